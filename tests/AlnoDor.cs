using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RSV232;
using Xunit;

namespace Security.Tests
{
    // One AlnoDor window for all tests: it holds the WebSocket server's port.
    static class AlnoDor
    {
        public static readonly Form1 Form = new Form1(false);

        public static string Text(string name)
        {
            return Form.Controls.Find(name, true)[0].Text;
        }

        public static bool Enabled(string name)
        {
            return Form.Controls.Find(name, true)[0].Enabled;
        }

        // What appServer_NewMessageReceived does once an answer is sent: the next document starts afresh.
        public static void Sent()
        {
            typeof(Form1).GetField("czesci", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, "");
            typeof(Form1).GetField("licznik_czesci", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, 0);
        }

        // Runs the action, closing the message boxes and dialogs it shows with the answer (in a list, the item
        // that starts with choice); returns their texts.
        public static string[] ClosingMessageBoxes(Action action, DialogResult answer = DialogResult.Cancel, string choice = null)
        {
            var texts = new System.Collections.Generic.List<string>();
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
                    {
                        texts.Add(string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text)) + " " + box.Text);
                        if (choice != null)
                            foreach (ListBox list in box.Controls.OfType<ListBox>())
                                list.SelectedIndex = list.FindString(choice);
                        if (box.Modal)
                            box.DialogResult = answer;
                    }
                };
                timer.Start();
                action();
            }
            return texts.ToArray();
        }
    }

    [CollectionDefinition("AlnoDor", DisableParallelization = true)]
    public class AlnoDorCollection { }
}
