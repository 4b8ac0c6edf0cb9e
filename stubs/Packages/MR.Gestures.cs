// Stand-in for the package MR.Gestures, which no registry serves: a Xamarin.Forms DatePicker that
// raises Swiped. On a phone the touch handler raises it; here RaiseSwiped is the one way to do so.
using System;

namespace MR.Gestures
{
    public enum Direction
    {
        Left,
        Right,
        Up,
        Down
    }

    public class SwipeEventArgs : EventArgs
    {
        public SwipeEventArgs(Direction direction)
        {
            Direction = direction;
        }

        public Direction Direction { get; }
    }

    public class DatePicker : Xamarin.Forms.DatePicker
    {
        public event EventHandler<SwipeEventArgs> Swiped;

        public void RaiseSwiped(Direction direction)
        {
            Swiped?.Invoke(this, new SwipeEventArgs(direction));
        }
    }
}
