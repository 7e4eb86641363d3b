namespace HelperControl
{
    /// <summary>
    /// A plug-in that Ontrol loads from Controls/&lt;name&gt;/OnControl.dll.
    /// </summary>
    public interface IControl
    {
        /// <summary>
        /// Runs the plug-in on the program that had the focus when Alt+O was pressed.
        /// </summary>
        void ControlFunction(ProcessInfo processInfo);

        /// <summary>
        /// Called once after loading, with the plug-in's own folder.
        /// </summary>
        void InitialControl(string controlFolder);

        /// <summary>
        /// Called after an argument in the plug-in's ControlConfig.xml was saved.
        /// </summary>
        void ChangeArgument();
    }
}
