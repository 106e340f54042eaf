// Replaces the outside library ZGuiLib: arguments of TreeListView.OnValueChanged (a value edited in the list).
using System;

namespace ZGuiLib
{
    public class EventArgsValueChanged : EventArgs
    {
        public int Addr { get; private set; }
        public int Value { get; private set; }
        public int Size { get; private set; }

        public EventArgsValueChanged(int addr, int value, int size)
        {
            Addr = addr;
            Value = value;
            Size = size;
        }
    }
}
