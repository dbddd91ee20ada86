/*
 * Code-behind for the about view. The constructor fills the version line from assembly metadata.
 * Click handlers open bundled PDF documents, a mailto link and the web address shown in the text
 * blocks. Visibility changes and leave checks are passed on to Vm_80_About.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using EdExtensions;

namespace IPO_SO
{
    public partial class Uc_80_About : UserControl, ICanLeave
    {
        private Vm_80_About _mdl;


        public Uc_80_About()
        {
            this.InitializeComponent();
            this._mdl = (Vm_80_About)this.DataContext;
            // When Statiko.IsRunning is false, the constructor stops after taking the model, and
            // currVerTxt keeps its XAML text.
            if (Statiko.IsRunning == false) return;

            var asm = Assembly.GetExecutingAssembly();
            var product = asm.GetCustomAttribute<AssemblyProductAttribute>();

            // Produces "{Product} v{assembly version} от {BuildDate}"; a missing product attribute
            // leaves that part empty.
            currVerTxt.Text = string.Format("{0} v{1} от {2}", product?.Product, asm.GetName().Version, Statiko.BuildDate); //Current assembly version;
        }


        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool && (bool)e.NewValue)
                this._mdl.OnShow();
            else
            {
                this._mdl.Clear_Mode();
                Memori.ForceClean();
            }
        }



        public bool CanLeaveMode(out string denyReason) => this._mdl.CanLeaveMode(out denyReason);


        private void DocLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // All five doc links share this handler: sender must be a TextBlock, and its name
            // picks a two-digit prefix; unknown names do nothing.
            switch (((TextBlock)sender).Name)
            {
                case "doc0Link": OpenDoc("00"); break;
                case "doc1Link": OpenDoc("01"); break;
                case "doc2Link": OpenDoc("02"); break;
                case "doc3Link": OpenDoc("03"); break;
                case "doc4Link": OpenDoc("04"); break;
                default: break;
            }
        }

        private void OpenDoc(string docNameStart)
        {
            var ndFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Docs");
            if (Directory.Exists(ndFolderPath) == false)
            {
                EdMessa.ShowStop("Документация не найдена.", "Стоп");
                return;
            }

            // The prefix builds the pattern, so "02" matches "02.<anything>.pdf" in the Docs
            // folder under the application base directory; the first match is opened.
            var filePath = Directory.GetFiles(ndFolderPath, docNameStart + ".*.pdf")?.FirstOrDefault();
            if (filePath == null)
            {
                EdMessa.ShowWarning("Документ не найден.", "Внимание");
                return;
            }

            Process.Start(filePath);
        }


        private void EmailTxt_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string email = "mailto:" + emailTxt.Text;
            // The address is escaped after the scheme is added, so characters such as spaces
            // become valid in the URI passed to the shell.
            email = Uri.EscapeUriString(email);
            Process.Start(email);
        }

        private void WebTxt_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The displayed text goes to the shell unchanged, so the shell picks the handler for
            // it.
            Process.Start(webTxt.Text);
        }}
}
