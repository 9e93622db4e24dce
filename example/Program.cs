// The ASCOM client's part, and no more: `example <driver ID>` points the drivers at the stand-in
// focuser controller, creates the driver from its ID as a late-bound COM client would, then reads
// one call a line from standard input and prints what comes back:
//   Name              property get, or a call without arguments
//   Name = value      property set
//   Name arg ...      a call; arguments split on spaces (the last one takes the rest of the line),
//                     an argument left out is empty, a Type parameter gets the driver's type
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Microsoft.VisualBasic;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        UsbLibrary.UsbHidPort.Devices = new Stubs.FocuserControllers();
        object driver = Interaction.CreateObject(args[0]);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "") continue;
            try
            {
                object result = Call(driver, line.Trim());
                if (result is IEnumerable && !(result is string))
                    result = string.Join(", ", ((IEnumerable)result).Cast<object>());
                Console.WriteLine(result ?? "OK");
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException) e = e.InnerException;
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
            }
        }
    }

    static object Call(object driver, string line)
    {
        Type type = driver.GetType();
        string[] words = line.Split(new[] { ' ' }, 2);
        string name = words[0], rest = words.Length > 1 ? words[1].Trim() : "";
        PropertyInfo property = type.GetProperty(name);
        if (property != null && rest.StartsWith("="))
        {
            property.SetValue(driver, Convert.ChangeType(rest.Substring(1).Trim(), property.PropertyType), null);
            return null;
        }
        if (property != null)
            return property.GetValue(driver, null);
        MethodInfo method = type.GetMethod(name);
        if (method == null)
            throw new MissingMemberException(type.FullName, name);
        ParameterInfo[] parameters = method.GetParameters();
        string[] values = rest.Split(new[] { ' ' }, Math.Max(parameters.Length, 1));
        object[] arguments = parameters.Select((p, i) => p.ParameterType == typeof(Type) ? type
            : Convert.ChangeType(i < values.Length ? values[i] : "", p.ParameterType)).ToArray();
        return method.Invoke(driver, arguments);
    }
}
