/*
 * Carries one markup through the requests to reveal it, raised by the data panel and by the view
 * model. The overlay handles both. The markup is set only in the constructor.
 */
using EldaDor;

using System;



namespace EldaDorView
{
    /// <summary>Details for a request to reveal a markup in the table or on the drawing.</summary>
    public sealed class MarkupEventArgs : EventArgs
    {
        /// <summary>Creates event details for a markup.</summary>
        public MarkupEventArgs(MarkupModel markup)
        {
            Markup = markup;
        }



        /// <summary>Gets the markup requested by the view.</summary>
        public MarkupModel Markup { get; private set; }
    }
}
