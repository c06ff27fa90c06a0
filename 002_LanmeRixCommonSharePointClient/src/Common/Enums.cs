namespace LanmeRix.Common
{
    /// <summary>
    /// Imported by the forms with "using static"; the option enums they use live in
    /// LanmeRix.Common.Controls.Forms.
    /// </summary>
    public static class Enums
    {
    }
}
