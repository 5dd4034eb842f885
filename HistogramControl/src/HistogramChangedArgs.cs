/*
 * Event data holding one histogram choice, luminance or red, green or blue, set once by the
 * constructor.
 */
using System;

public class HistogramChangedArgs : EventArgs {
    public HistogramSelection selection;

    public enum HistogramSelection {
        Luminance, Red, Green, Blue
    };

    public HistogramChangedArgs(HistogramSelection selectionParam) {
        this.selection = selectionParam;
    }
}
