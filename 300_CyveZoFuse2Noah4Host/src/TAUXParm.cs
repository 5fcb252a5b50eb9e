/*
 * Short-backed auxiliary parameter codes: 0 unknown, 1 none, 2 to 12 named materials, and 21 to 23
 * user slots; 13 to 20 are unused.
 */
namespace CyveZo.Fuse2.Noah4Host;

public enum TAUXParm : short
{
    TA_Unknown = 0,
    TA_NoAUXParm = 1,
    TA_MonoSyllabicWords = 2,
    TA_MultiSyllabicWords = 3,
    TA_DichoticWords = 4,
    TA_Freiburger = 5,
    TA_Reim = 6,
    TA_Numerals = 7,
    TA_SpondaicWords = 8,
    TA_ConversationalSpeech = 9,
    TA_PhoneticallyBalanced = 10,
    TA_SentenceMaterial = 11,
    TA_BodyParts = 12,

    TA_User1 = 21,
    TA_User2 = 22,
    TA_User3 = 23
}
