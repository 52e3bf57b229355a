/*
 * Defines the handler signature for wizard page events, taking a sender and PageEventArgs.
 */
using System;

namespace TORTATOR.Controls.Wizard
{
    internal delegate void PageEventHandler(System.Object sender, PageEventArgs e);
}
