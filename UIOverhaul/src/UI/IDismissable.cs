namespace UIOverhaul.UI
{
    /// <summary>An overlay that OverlayManager can close when another one opens.</summary>
    public interface IDismissable
    {
        void Dismiss();
    }
}
