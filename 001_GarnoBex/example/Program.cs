/*
 * Builds one command frame with the GarnoBex library and prints it as hex, then reads reply frames
 * as hex lines from standard input until end of input. Each reply must pass DecapsulateMessage
 * before it goes to ParseDplusCommand. Every public event of the library object is wired by
 * reflection to PrintEvent, which dumps that event's public fields.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using GarnoBex;

// The host's part: send a command frame, then hand each reply frame to the library.
public static class Program
{
    public static void Main()
    {
        GarreRexPlus dplus = new GarreRexPlus();
        foreach (EventInfo ev in typeof(GarreRexPlus).GetEvents())
            ev.AddEventHandler(dplus, Delegate.CreateDelegate(ev.EventHandlerType, typeof(Program).GetMethod("PrintEvent")));

        Console.WriteLine("GetPlantName frame: " + Convert.ToHexString(dplus.CreateMessage_IOT_GetPlantName()));
        Console.WriteLine("Paste reply frames as hex, one per line:");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "") continue;
            // Convert.FromHexString throws a FormatException on an odd-length or non-hex line, and
            // nothing here catches it.
            byte[] frame = Convert.FromHexString(line.Trim());
            if (!dplus.DecapsulateMessage(frame))
                Console.WriteLine("bad frame");
            else
                dplus.ParseDplusCommand(frame);
        }
    }

    public static void PrintEvent(object sender, EventArgs e)
    {
        Console.WriteLine(e.GetType().Name.Replace("EventArgs_", "") + ":");
        foreach (FieldInfo f in e.GetType().GetFields())
        {
            object value = f.GetValue(e);
            // Strings are excluded because a string is itself IEnumerable and would otherwise be
            // joined character by character.
            if (value is IEnumerable list && !(value is string))
                value = string.Join(", ", list.Cast<object>());
            Console.WriteLine("  " + f.Name + " = " + value);
        }
    }
}
