namespace CyveZo.Fuse2.StatemachinePresentation;

/// <summary>
/// The layout type names.
/// </summary>
public enum LayoutTypes
{
   /// <summary>Headline for the end user</summary>
   EmphasisedTitle,

   /// <summary>Headline for the end user</summary>
   Title,

   /// <summary>Title for the end user, below headline title</summary>
   SubTitle,

   /// <summary>Important information to the user</summary>
   ImportantInformation,

   /// <summary>Relevant secondary information to the user</summary>
   Information,

   /// <summary>Footnote text</summary>
   Footnote,
}
