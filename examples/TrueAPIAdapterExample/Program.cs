/*
 * Builds properties of several kinds from text and prints each one's name, size and value cast
 * back to string. It then wraps one card handle twice, disposing each wrapper.
 */
using System;
using TrueAPIAdapter;

class Program
{
    static void Show(string text, TA_Property p)
    {
        // Printing the input beside the string cast shows how each property reads back.
        Console.WriteLine("{0}: \"{1}\" -> {2} bytes -> \"{3}\"", p.m_TA_PropName, text, p.m_TA_PropSize, (string)p);
    }

    static void Main()
    {
        Show("2", new TA_Property(TA_Card_Property.TA_Card_Prop_Kind, "2"));
        Show("1700000000", new TA_Property(TA_Card_Property.TA_Card_Prop_Created, "1700000000"));
        Show("-3", new TA_Property(TA_Shortcut_Property.TA_Shortcut_Prop_Index, "-3"));
        Show("true", new TA_Property(TA_Identity_Property.TA_Id_User_Enrolled, "true"));
        Show("TA_Err_HandleReleased", new TA_Property(TA_API_Context_Property.TA_API_LastError, "TA_Err_HandleReleased"));
        Show("18446744073709551615", new TA_Property(TA_API_Context_Property.TA_API_ParentWindowHandle, "18446744073709551615"));

        uint handle = 7;
        using (TA_Card card = new TA_Card(ref handle))
        {
        }
        Console.WriteLine("card {0} released", handle);
        try
        {
            // This reuses the same handle variable. A TA_Exception raised here is caught and its
            // message printed.
            new TA_Card(ref handle).Dispose();
        }
        catch (TA_Exception e)
        {
            Console.WriteLine("second release of card {0}: {1}", handle, e.Message);
        }
    }
}
