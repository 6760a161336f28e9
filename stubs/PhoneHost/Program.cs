// Stand-in for the phone itself: `dotnet run --project stubs/PhoneHost`, then one command a line (see README).
using System;
using System.Reflection;
using System.Windows;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone(TimeSpan.FromSeconds(1));
            // each message box takes the next line as its answer
            phone.Answer = (text, button) =>
            {
                Console.WriteLine("MESSAGE " + text + (button == MessageBoxButton.OKCancel ? " [ok/cancel]" : " [ok]"));
                var answer = Console.ReadLine();
                return answer != null && answer.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
            };
            phone.Told = Console.WriteLine;
            phone.Start();
            Print(phone);
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, 2);
                var rest = words.Length > 1 ? words[1] : "";
                var first = rest.Split(new[] { ' ' }, 2);
                var second = first.Length > 1 ? first[1] : "";
                switch (words[0])
                {
                    case "tap":
                        if (second != "" && phone.Page.FindName(first[0]) is System.Windows.Controls.ItemsControl)
                        {
                            phone.Tap(first[0], second);
                        }
                        else
                        {
                            phone.Tap(rest);
                        }
                        break;
                    case "select":
                        phone.Select(first[0], second);
                        break;
                    case "type":
                        phone.Type(first[0], second);
                        break;
                    case "back":
                        phone.Back();
                        break;
                    case "wait":
                        phone.Wait(double.Parse(rest));
                        break;
                    case "deactivate":
                        phone.Deactivate();
                        break;
                    case "activate":
                        phone.Activate();
                        break;
                    case "":
                        continue;
                    default:
                        Console.WriteLine("unknown command: " + words[0]);
                        continue;
                }
                Print(phone);
            }
            if (!phone.Closed)
            {
                phone.Close();
            }
        }

        private static void Print(Phone phone)
        {
            foreach (var error in phone.Errors)
            {
                var exception = error is TargetInvocationException ? error.InnerException : error;
                Console.WriteLine("ERROR " + exception.GetType().Name + ": " + exception.Message);
            }
            phone.Errors.Clear();
            Console.WriteLine(phone.Closed ? "(the app has closed)" : phone.Screen());
            Console.WriteLine();
        }
    }
}
