namespace PluginInterface
{
    /// <summary>
    /// This interface is for panels that can turn highlighting of their child controls on or off.
    /// </summary>
    public interface IInfoPanel
    {
        /// <summary>
        /// changes the highlight property of the controls inside the control.
        /// </summary>
        /// <param name="highlight"></param>
        void highlight(bool highlight);
    }
}
