namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Environment ids of the programs (DomainEnvironment.EnvironmentID, Program.EnvironmentId).
    /// </summary>
    public enum Environments : short
    {
        AllAround = 1,
        Restaurant = 2,
        AutoPhone = 5,
        REMTest = 8,
        SpeechInNoise = 15,
        Miscellaneous = 16,
        Chat = 17,
        Phone_client_side = 18,
        Music = 19,
        PartyMusic = 20,
        Transparency = 21,
        ListenAid = 22,
        MultipleSpeakers = 23
    }
}
