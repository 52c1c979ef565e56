// Stand-in for Dongzr.MidiLite.MmTimer, an outside multimedia-timer component that no
// package registry serves: only what Form1.Designer.cs calls (the constructor taking
// an IContainer, Interval, Mode and Tick). Form1 never starts it, so it never ticks.
using System;
using System.ComponentModel;

namespace Dongzr.MidiLite
{
    public enum MmTimerMode
    {
        OneShot,
        Periodic,
    }

    public class MmTimer : Component
    {
        public MmTimer(IContainer container)
        {
            container.Add(this);
        }

        public int Interval { get; set; }

        public MmTimerMode Mode { get; set; }

        public event EventHandler Tick;
    }
}
