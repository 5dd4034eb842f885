/*
 * Event data holding one line choice, all lines, a single colour channel, or luminance.
 */
using System;

public class LineChangedArgs : EventArgs {
    public LineSelection selection;

    public enum LineSelection {
        All, Red, Green, Blue, Luminance
    };

    public LineChangedArgs(LineSelection selectionParam) {
        this.selection = selectionParam;
    }
}
