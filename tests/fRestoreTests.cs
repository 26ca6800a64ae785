/*
 * xUnit tests that drive the restore form against a real Backup folder beside the program and a
 * local mysql.exe. Backup writes encrypted zip files with chosen modification times. Answering
 * confirms the dialogs an action opens. Restore picks a listing by its text and clicks restore.
 * Query reads results back through the mysql command line. The tests share the Backup folder on
 * disk, and the constructor resets that folder before each test.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using Xunit;

namespace TellyRestore.Tests
{
    public class fRestoreTests
    {
        static readonly string AppDir = My.MyProject.Application.Info.DirectoryPath;
        static readonly string BackupDir = Path.Combine(AppDir, "Backup");

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before each one. The invariant
        /// culture fixes the date text the list shows, and emptying the folder keeps earlier tests'
        /// backups out of the listing.
        /// </summary>
        public fRestoreTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (Directory.Exists(BackupDir))
                Directory.Delete(BackupDir, true);
            Directory.CreateDirectory(BackupDir);
        }

        /// <summary>
        /// Writes a password-protected zip holding a single entry of SQL text under the given name.
        /// The tests expect the modification time to set the listing's order and shown date.
        /// </summary>
        static void Backup(string name, DateTime time, string entry = "data.dump", string sql = "")
        {
            string path = Path.Combine(BackupDir, name);
            using (var zip = new ZipFile())
            {
                zip.Password = "ZIP_PASSWORD_PLACEHOLDER";
                zip.Encryption = EncryptionAlgorithm.PkzipWeak;
                zip.AddEntry(entry, sql);
                zip.Save(path);
            }
            // This comes after Save because saving writes the file and would reset the time.
            File.SetLastWriteTime(path, time);
        }

        // Runs act while a timer presses Yes or OK on every dialog it opens.
        static void Answering(Action act)
        {
            // A Forms timer ticks only while messages are pumped. A modal dialog opened by act
            // runs its own loop, which lets the tick find and click its button.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // fRestore is skipped so its own buttons are never pressed. ToList copies the
                    // buttons first, because clicking closes forms and changes OpenForms.
                    foreach (var button in Application.OpenForms.Cast<Form>().Where(f => !(f is fRestore))
                        .SelectMany(f => f.Controls.OfType<Button>()).Where(b => b.Text == "Yes" || b.Text == "OK").ToList())
                        button.PerformClick();
                };
                timer.Start();
                act();
            }
        }

        /// <summary>
        /// Only the two .sbk files may appear, not notes.txt, and the newer file comes first.
        /// </summary>
        [Fact]
        public void ListsOnlyBackupsNewestFirst()
        {
            Backup("a.sbk", new DateTime(2026, 1, 2, 9, 30, 0));
            Backup("TBak-shop-20260301.sbk", new DateTime(2026, 3, 1, 14, 5, 6));
            File.WriteAllText(Path.Combine(BackupDir, "notes.txt"), "");
            using (var form = new fRestore())
            {
                form.Show();
                Assert.Equal(new[]
                {
                    "TBak-shop-20260301.sbk - 01/03/2026 02:05:06 PM",
                    "a.sbk            - 02/01/2026 09:30:00 AM",
                }, form.ListBox1.Items.Cast<string>());
            }
        }

        /// <summary>
        /// With mysql.exe renamed, the form's dialog is confirmed and the list stays empty. The
        /// finally block renames the file back so later tests can still call it.
        /// </summary>
        [Fact]
        public void WithoutMysqlListsNothing()
        {
            Backup("a.sbk", DateTime.Now);
            string mysql = Path.Combine(AppDir, "mysql.exe");
            File.Move(mysql, mysql + ".off");
            try
            {
                using (var form = new fRestore())
                {
                    Answering(form.Show);
                    Assert.Empty(form.ListBox1.Items);
                }
            }
            finally
            {
                File.Move(mysql + ".off", mysql);
            }
        }

        /// <summary>
        /// The first tick that finds the form clicks Exit. Any later tick means Main is still
        /// running, so the test records a hang and forces the loop to end.
        /// </summary>
        [Fact]
        public void ExitClosesTheWindowAndEndsTheProgram()
        {
            bool clicked = false, hung = false;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<fRestore>().FirstOrDefault();
                    if (clicked)
                    {
                        hung = true;
                        Application.Exit();
                    }
                    else if (form != null)
                    {
                        clicked = true;
                        form.btnExit.PerformClick();
                    }
                };
                timer.Start();
                // Main blocks in the message loop until the main form closes, so the timer has to
                // be started first.
                My.MyApplication.Main(new string[0]);
            }
            Assert.True(clicked);
            Assert.False(hung);
        }

        /// <summary>
        /// -N leaves out column headers, so two rows come back as "one\ntwo\n". Reading all output
        /// before WaitForExit keeps a full pipe from stalling the process.
        /// </summary>
        static string Query(string sql)
        {
            var info = new ProcessStartInfo(Path.Combine(AppDir, "mysql.exe"),
                "-u root -pMYSQL_PASSWORD_PLACEHOLDER --port=33065 -N -e \"" + sql + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        static void Restore(string name)
        {
            using (var form = new fRestore())
            {
                form.Show();
                // FindString matches the first item that starts with the text, so a prefix such as
                // "TBak-shop$x-" is enough.
                form.ListBox1.SelectedIndex = form.ListBox1.FindString(name);
                Answering(form.btnRestore.PerformClick);
            }
        }

        const string Table = "CREATE TABLE items (id INT, name VARCHAR(20));";

        [Fact]
        public void RestoresTheChosenBackupIntoItsDatabase()
        {
            // A TBak-shop name restores into za_data_shop. The second restore must leave only the
            // new row.
            Backup("TBak-shop-20261201.sbk", DateTime.Now, "shop.dump", Table + "INSERT INTO items VALUES (1, 'one'), (2, 'two');");
            Restore("TBak-shop-20261201.sbk");
            Assert.Equal("one\ntwo\n", Query("SELECT name FROM za_data_shop.items ORDER BY id"));

            Backup("TBak-shop-20261202.sbk", DateTime.Now, "shop.dump", Table + "INSERT INTO items VALUES (3, 'three');");
            Restore("TBak-shop-20261202.sbk");
            Assert.Equal("three\n", Query("SELECT name FROM za_data_shop.items ORDER BY id"));

            string badDump = Path.Combine(AppDir, "bad.dump");
            File.WriteAllText(badDump, Table + "INSERT INTO items VALUES (4,");
            using (var form = new fRestore())
            {
                form.Show();
                // Throws<Exception> passes only for that exact type, not for a subclass.
                Assert.Throws<Exception>(() => form.RestoreDumpFile("za_data_shop", badDump));
            }
        }

        [Fact]
        public void BackupNameGivesTheDatabaseAndBadBackupsChangeNone()
        {
            // A TellyBak name goes to za_default_data.
            Backup("TellyBak-20261201.sbk", DateTime.Now, "telly.dump", Table + "INSERT INTO items VALUES (1, 'default');");
            Restore("TellyBak-20261201.sbk");
            Assert.Equal("default\n", Query("SELECT name FROM za_default_data.items"));

            string databases = Query("SHOW DATABASES");
            // A $ in the name, a prefix other than TBak and an entry named differently from the
            // database must each leave the database list unchanged.
            Backup("TBak-shop$x-20261201.sbk", DateTime.Now, "shop.dump", Table);
            Backup("Bak-other-20261201.sbk", DateTime.Now, "shop.dump", Table);
            Backup("TBak-nodump-20261201.sbk", DateTime.Now, "nodump.sql", Table);
            foreach (string name in new[] { "TBak-shop$x-", "Bak-other-", "TBak-nodump-" })
                Restore(name);
            Assert.Equal(databases, Query("SHOW DATABASES"));
        }
    }
}
