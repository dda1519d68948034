using System;

/// <summary>
/// One line of dialog: who says it, the text, the side the speaker shows on, and whether the player
/// must tap to go on.
/// </summary>
[Serializable]
public class SingleDialogData
{
    public CharacterAvatar speaker;
    public string content;
    public LeftRight leftRight;
    public bool manualSkip;

    /// <summary>
    /// The text as written, with its "{0}" style placeholders, kept on the first InsertVariable so
    /// the line can be filled again with other values.
    /// </summary>
    [NonSerialized]
    private string template;

    /// <summary>
    /// Fills the placeholders of the text with the given values.
    /// </summary>
    public void InsertVariable(string[] variables)
    {
        if (template == null)
            template = content;
        content = string.Format(template, variables);
    }
}
