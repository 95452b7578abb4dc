namespace CustomUI
{
    /// <summary>
    /// The button that closed a Dialog. OK, Okay, PositiveAction and Option1 are other names of Ok, the
    /// first button.
    /// </summary>
    public enum DialogButtonOption
    {
        NotSet,
        Ok,
        OK = Ok,
        Okay = Ok,
        PositiveAction = Ok,
        Option1 = Ok,
        Cancel,
        CustomAction
    }
}
