// The settings an operator keeps, through the File menu and its dialogs (file names typed into
// them): Export Filters; Export Preferences; Reset user profile to factory default and Export
// Preferences again; Import Preferences of the first export and Export Preferences again; a user
// profile "site" made and loaded in Work with User Profiles and loaded from Load User Profile;
// then the window closed, which keeps the profile list.
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TabPlugin
{
    class SettingsDriver : Driver
    {
        public SettingsDriver(Form main, string dir, string report) : base(main, report)
        {
            WithFile("Export Filters...", "Save", Path.Combine(dir, "filters.xml"));
            WithFile("Export Preferences...", "Save", Path.Combine(dir, "prefs.xml"));
            Step(() => { Click("Reset user profile to factory default"); return true; });
            WithFile("Export Preferences...", "Save", Path.Combine(dir, "prefs-reset.xml"));
            WithFile("Import Preferences...", "Open", Path.Combine(dir, "prefs.xml"));
            WithFile("Export Preferences...", "Save", Path.Combine(dir, "prefs-imported.xml"));
            Step(() => { Click("Work with User Profiles..."); return true; });
            Step(() =>
            {
                Form f = Profiles();
                if (f == null)
                    return false;
                Controls(f).OfType<TextBox>().First().Text = "site";
                return true;
            });
            Step(() =>
            {
                Button create = Controls(Profiles()).OfType<Button>().First(b => b.Text == "Create");
                return create.Enabled && Later(() => create.PerformClick());
            });
            Step(() => Controls(Profiles()).OfType<ListBox>().First().Items.Contains("site"));
            Step(() =>
            {
                Controls(Profiles()).OfType<ListBox>().First().SelectedItem = "site";
                Button load = Controls(Profiles()).OfType<Button>().First(b => b.Text == "Load");
                return Later(() => load.PerformClick());
            });
            Step(() =>
            {
                if (!Answer("OK"))
                    return false;
                Report("profile loaded in the dialog");
                return true;
            });
            Step(() => Answer("Exit"));
            Step(() => NoDialog() && Later(() => Item("site").PerformClick()));
            Step(() =>
            {
                if (!Answer("OK"))
                    return false;
                Report("profile loaded");
                return true;
            });
            Step(() =>
            {
                if (!NoDialog())
                    return false;
                Report("done");
                Later(() => m_main.Close());
                return true;
            });
        }

        Form Profiles()
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == "Memorized User Preferences");
        }

        /// <summary>A menu item whose file dialog gets the file name and the button.</summary>
        void WithFile(string item, string button, string file)
        {
            Step(() => { Click(item); return true; });
            Step(() => Answer(button, file));
            Step(() =>
            {
                if (!NoDialog())
                    return false;
                Report(item + " " + Path.GetFileName(file));
                return true;
            });
        }
    }
}
