namespace CyveZo.Fuse3.Bindable.Interfaces;

 /// <summary>
 /// TextWrapping describes how to wrap text that exceeds the line width.
 /// </summary>
 public enum TextWrapping
 {
    /// <summary>
    /// Wrap when there is an explicit line break or when a visual line is too wide to fit within the allotted width and there is a place to break. In the case where there is not a place to break, wrap at a character boundary causing the content to overflow the width. 
    /// </summary>
    WrapWithOverflow = 0,

    /// <summary>
    /// Wrap only when there is an explicit line break. Lines that are too wide to fit within the alloted space are cropped. 
    /// </summary>
    NoWrap = 1,
            
    /// <summary>
    /// Wrap when there is an explicit line break or when a visual line is too wide to fit within the allotted width. If there is not a valid location to break the current visual line, an internal algorithm that is tailored to the current alphabet system is used to split the visual line at a valid location.
    /// </summary>
    Wrap = 2
 }
