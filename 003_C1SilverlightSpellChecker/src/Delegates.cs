/*
 * Declares the handler signatures for the spell checker's events, each taking a sender and its own
 * event-args type.
 */
using System;

namespace C1.Silverlight.SpellChecker
{
   public delegate void BadWordEventHandler(object sender, BadWordEventArgs e);
   public delegate void AutoReplaceEventHandler(object sender, AutoReplaceEventArgs e);
   public delegate void ContextMenuEventHandler(object sender, ContextMenuEventArgs e);
   public delegate void CheckControlCompletedEventHandler(object sender, CheckControlCompletedEventArgs e);
}
