namespace CyveZo.Fuse.Hosts
{
    /// <summary>
    /// The Noah data-type codes the Noah host stores and reads its actions under (the codes of
    /// 300's Noah host: the audiogram, the two REM sides, the instrument selection and fitting of
    /// each side, the journal, the other data and the questionnaire).
    /// </summary>
    public enum NoahStorageIndex : short
    {
        NoahAudiogram = 1,
        RemData = 3,
        RemDataRight = 4,
        LeftSelection = 129,
        RightSelection = 130,
        LeftProductData = 131,
        RightProductData = 132,
        Notes = 256,
        OtherData = 257,
        QuestionData = 259
    }
}
