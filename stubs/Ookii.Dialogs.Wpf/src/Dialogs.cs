// Заглушка библиотеки Ookii.Dialogs.Wpf, написанная по её вызовам из IPO_SO: диалоги выбора папки и
// сохранения файла передаются диалогам WinForms.
using System;
using System.Threading;
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; private set; }

        public bool? ShowDialog()
        {
            // This stub shows the WinForms FolderBrowserDialog tree instead of the Vista-style
            // folder picker that Ookii.Dialogs.Wpf shows.
            using (var d = new FolderBrowserDialog())
            {
                if (!Sta.Run(() => d.ShowDialog() == DialogResult.OK)) return false;
                SelectedPath = d.SelectedPath;
                return true;
            }
        }
    }

    public class VistaSaveFileDialog
    {
        public bool AddExtension { get; set; }
        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public string FileName { get; set; }

        public bool? ShowDialog()
        {
            using (var d = new SaveFileDialog { AddExtension = AddExtension, DefaultExt = DefaultExt, Filter = Filter, FileName = FileName })
            {
                if (!Sta.Run(() => d.ShowDialog() == DialogResult.OK)) return false;
                FileName = d.FileName;
                return true;
            }
        }
    }

    internal static class Sta
    {
        /// <summary>Диалогам WinForms нужен поток STA, а вызывают их и из рабочих потоков.</summary>
        internal static bool Run(Func<bool> show)
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) return show();
            bool result = false;
            var t = new Thread(() => result = show());
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            return result;
        }
    }
}
