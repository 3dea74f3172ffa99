namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The stations the stage can be at: the tool, where tests are made, and the camera
    /// stations. Undefined (the default) means not set or not known.
    /// </summary>
    public enum StagePosition
    {
        Undefined,
        ToolPosition,
        Camera,
        Load,
        Microscope
    }
}
