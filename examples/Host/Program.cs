// The host's part, as a POS program or 1C:Enterprise plays it through COM: creates the driver
// class that carries the ProgId given as the argument, then makes one call a line from standard
// input, `Name;arg1;arg2;…` (a bare name reads a property), and prints what each call returned
// and its out values.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var type = new[] { "CheckBox.FiscalDriver.dll", "AddIn.dll" }
                .SelectMany(file => Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)).GetExportedTypes())
                .FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == args.FirstOrDefault());
            if (type == null)
            {
                Console.Error.WriteLine("usage: Host Checkbox.Maria301MTM|AddIn.CheckboxKasa < calls.txt");
                return 1;
            }
            var driver = Activator.CreateInstance(type);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                var parts = line.Split(';');
                var method = type.GetMethods().Where(m => m.Name == parts[0] && m.GetParameters().Length >= parts.Length - 1)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (method == null)
                {
                    Console.WriteLine($"{parts[0]} = {type.GetProperty(parts[0])?.GetValue(driver)}");
                    continue;
                }
                var parameters = method.GetParameters();
                var values = parameters.Select((p, i) => i + 1 < parts.Length ? Argument(parts[i + 1], p.ParameterType)
                    : p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                var result = method.Invoke(driver, values);
                Console.WriteLine($"{parts[0]} -> {result}" + string.Concat(parameters.Where(p => p.IsOut).Select(p => $", {p.Name} = {values[p.Position]}")));
            }
            return 0;
        }

        private static object Argument(string text, Type type)
        {
            if (type.IsByRef) return null;
            if (type == typeof(double[])) return text.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return type == typeof(object) ? text : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
