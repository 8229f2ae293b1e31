/*
 * Event data that carries one text value in input.
 */
using System;

namespace MoviePoster
{
    public class InputEventArgs : EventArgs
    {
        public String input { get; set; }

    }
}
