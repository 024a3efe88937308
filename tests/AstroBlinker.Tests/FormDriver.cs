using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AstroBlinker.Tests
{
    /// <summary>
    /// Drives a Form1 as a user would: its private handlers are called through reflection, and a
    /// timer answers Mono's modal file dialogs with the queued paths and closes its message boxes.
    /// </summary>
    public class FormDriver : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public readonly Form1 Form = new Form1();
        public readonly Queue<string> Paths = new Queue<string>();
        public readonly List<string> Messages = new List<string>();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "astroblinker-tests");
        private readonly Timer timer = new Timer { Interval = 700 };
        private readonly HashSet<Form> seen = new HashSet<Form>();

        public FormDriver()
        {
            Directory.CreateDirectory(Dir);
            Array.ForEach(Directory.GetFiles(Dir), File.Delete);
            // Mono's file dialog spins when the folder it last used is gone: it opens here instead.
            typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig").GetMethod("SetValue")
                .Invoke(null, new object[] { "FileDialog", "LastFolder", Dir });
            timer.Tick += answer;
            timer.Start();
        }

        public static object Field(object o, string name)
        {
            Type type = o.GetType();
            while (type.GetField(name, Private) == null)
                type = type.BaseType;
            return type.GetField(name, Private).GetValue(o);
        }

        public object Call(string method, params object[] args)
        {
            return typeof(Form1).GetMethod(method, Private).Invoke(Form, args);
        }

        public ImageView View(string name)
        {
            return (ImageView)Field(Form, name);
        }

        public string Log
        {
            get { return ((TextBox)Field(Form, "textBoxInfo")).Text; }
        }

        // A file dialog is answered on the second tick that finds it, once Mono's thumbnails are made.
        private void answer(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                FieldInfo text = f.GetType().GetField("msgbox_text", Private);
                FieldInfo owner = f.GetType().GetField("owner", Private);
                if (text != null)
                {
                    Messages.Add((string)text.GetValue(f));
                    f.Close();
                }
                else if (owner != null && owner.GetValue(f) is FileDialog && !seen.Add(f))
                {
                    object dialog = owner.GetValue(f);
                    ((ComboBox)Field(dialog, "fileNameComboBox")).Text = Paths.Dequeue();
                    ((Button)Field(dialog, "openSaveButton")).PerformClick();
                }
            }
        }

        public void Dispose()
        {
            timer.Dispose();
            Form.Dispose();
        }

        /*
         * Pixels whose colours differ by more than 40 in a channel
         */
        public static int Differences(Bitmap a, Bitmap b)
        {
            int count = 0;
            for (int y = 0; y < a.Height; y++)
                for (int x = 0; x < a.Width; x++)
                {
                    Color p = a.GetPixel(x, y), q = b.GetPixel(x, y);
                    if (Math.Abs(p.R - q.R) > 40 || Math.Abs(p.G - q.G) > 40 || Math.Abs(p.B - q.B) > 40)
                        count++;
                }
            return count;
        }

        /*
         * White discs of radius 4 on black, one at each centre
         */
        public static Bitmap DrawStars(int width, int height, IEnumerable<PointF> centres)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Black);
                foreach (PointF c in centres)
                    g.FillEllipse(Brushes.White, c.X - 4, c.Y - 4, 8, 8);
            }
            return bitmap;
        }

        /*
         * count stars at least 20 pixels apart, 40 pixels or more from the edges of a 640x480 field
         */
        public static List<PointF> StarField(int count)
        {
            Random random = new Random(7);
            List<PointF> stars = new List<PointF>();
            while (stars.Count < count)
            {
                PointF p = new PointF(40 + random.Next(560), 40 + random.Next(400));
                if (stars.All(s => Math.Abs(s.X - p.X) + Math.Abs(s.Y - p.Y) > 20))
                    stars.Add(p);
            }
            return stars;
        }

        /*
         * The star field turned by degrees about (300, 200), then shifted by (12, -7)
         */
        public static List<PointF> Turned(List<PointF> stars, double degrees)
        {
            double a = degrees * Math.PI / 180;
            return stars.Select(s => new PointF(
                (float)(300 + (s.X - 300) * Math.Cos(a) - (s.Y - 200) * Math.Sin(a) + 12),
                (float)(200 + (s.X - 300) * Math.Sin(a) + (s.Y - 200) * Math.Cos(a) - 7))).ToList();
        }

        /*
         * Loads the 4 degree turned pair into the views as Load Images does, then runs AutoMatch
         */
        public bool MatchTurnedPair(List<PointF> stars)
        {
            View("imageViewA").setImage(DrawStars(640, 480, stars));
            View("imageViewB").setImage(DrawStars(640, 480, Turned(stars, 4)));
            return (bool)Call("AutoMatch");
        }
    }
}
