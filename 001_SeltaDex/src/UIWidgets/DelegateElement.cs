/*
 * Declares the value-change handler signature used by widget events and a three-value channel
 * enum.
 */
using System;

namespace SeltaDex.UIWidgets

{
    public delegate void ValueChangeEventHandler(object sender, EventArgs e);

    public enum WidgetChannel
    {
        Object = 0,
        Overlay = 1,
        Background = 2
    }

}
