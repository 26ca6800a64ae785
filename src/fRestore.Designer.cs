using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Ionic.Zip;
using FileIO = Microsoft.VisualBasic.FileIO;

namespace TellyRestore
{
    [DesignerGenerated]
    public class fRestore : Form
    {
        private string sAppDir;

        private IContainer components = null;

        [AccessedThroughProperty("btnRestore")]
        private Button _btnRestore;

        [AccessedThroughProperty("btnExit")]
        private Button _btnExit;

        [AccessedThroughProperty("ListBox1")]
        private ListBox _ListBox1;

        public fRestore()
        {
            Load += fRestore_Load;
            InitializeComponent();
        }

        private void fRestore_Load(object sender, EventArgs e)
        {
            sAppDir = My.MyProject.Application.Info.DirectoryPath;

            if (!My.MyProject.Computer.FileSystem.FileExists(sAppDir + @"\mysql.exe"))
            {
                Interaction.MsgBox("File not found : mysql.exe", MsgBoxStyle.Critical);
                return;
            }

            try
            {
                DirectoryInfo oDir = My.MyProject.Computer.FileSystem.GetDirectoryInfo(sAppDir + @"\Backup");
                if (oDir != null)
                {
                    foreach (var afile in oDir.GetFiles().OrderByDescending(k => k.LastWriteTime))
                    {
                        if (afile.Extension == ".sbk")
                        {
                            string fName = afile.Name;
                            if (fName.Length < 16)
                                fName = (fName + Strings.Space(16)).Substring(0, 16);
                            ListBox1.Items.Add(fName + " - " + afile.LastWriteTime.ToString("dd/MM/yyyy hh:mm:ss tt"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("Error : " + ex.Message, MsgBoxStyle.OkOnly);
            }
        }

        private void btnRestore_Click(object sender, EventArgs e)
        {
            if (ListBox1.SelectedItem == null)
            {
                Interaction.MsgBox("Select backup file.", MsgBoxStyle.Information);
                return;
            }

            if (Interaction.MsgBox("Are you sure to restore backup: \r\n" + ListBox1.SelectedItem, MsgBoxStyle.Question | MsgBoxStyle.Critical | MsgBoxStyle.YesNo) == MsgBoxResult.No)
            {
                return;
            }

            try
            {
                string item = ListBox1.SelectedItem.ToString();
                string backupPath = Strings.Trim(Strings.Left(item, Strings.InStrRev(item, " - ") - 1));
                backupPath = sAppDir + @"\Backup\" + backupPath;
                string dumpFile = "";
                string db_name;
                FileInfo sbkfile = My.MyProject.Computer.FileSystem.GetFileInfo(backupPath);

                if (sbkfile.Name.StartsWith("TellyBak-"))
                {
                    db_name = "za_default_data";
                }
                else if (sbkfile.Name.StartsWith("TBak-"))
                {
                    string dbSuffix = sbkfile.Name.Split('-')[1];
                    if (!Regex.IsMatch(dbSuffix, "^[A-Za-z0-9_]*$"))
                    {
                        Interaction.MsgBox("Invalid backup filename '" + sbkfile.Name + "'.", MsgBoxStyle.Critical);
                        return;
                    }
                    db_name = "za_data_" + dbSuffix;
                }
                else
                {
                    Interaction.MsgBox("Invalid backup filename '" + sbkfile.Name + "'. Filename must start with 'TellyBak-' or 'TBak-'.", MsgBoxStyle.Critical);
                    return;
                }

                using (ZipFile zip = new ZipFile(backupPath))
                {
                    zip.Password = "ZIP_PASSWORD_PLACEHOLDER";
                    zip.Encryption = EncryptionAlgorithm.PkzipWeak;

                    try
                    {
                        foreach (ZipEntry entry in zip)
                        {
                            if (entry.FileName.ToLower().EndsWith(".dump"))
                            {
                                entry.Extract(sAppDir, ExtractExistingFileAction.OverwriteSilently);
                                dumpFile = sAppDir + @"\" + entry.FileName;
                                break;
                            }
                        }

                        if (string.IsNullOrEmpty(dumpFile))
                        {
                            Interaction.MsgBox("Invalid / corrupt backup file. Error : dump file not found.", MsgBoxStyle.OkOnly);
                            return;
                        }

                        RestoreDumpFile(db_name, dumpFile);
                    }
                    catch (Exception ex)
                    {
                        Interaction.MsgBox("Error occured while restoring file.\r\n" + ex.Message, MsgBoxStyle.OkOnly);
                        return;
                    }
                }

                My.MyProject.Computer.FileSystem.DeleteFile(dumpFile, FileIO.UIOption.OnlyErrorDialogs, FileIO.RecycleOption.DeletePermanently);
                Interaction.MsgBox("Restore completed.", MsgBoxStyle.Information);
                Close();
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("Restore failed. Error occured while trying to restore file\r\n" + ex.Message, MsgBoxStyle.Critical);
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        public void RestoreDumpFile(string db_name, string dump_file)
        {
            RunMysql("-u root -pMYSQL_PASSWORD_PLACEHOLDER --port=33065 -e \"DROP DATABASE IF EXISTS " + db_name + "\"", null);
            RunMysql("-u root -pMYSQL_PASSWORD_PLACEHOLDER --port=33065 -e \"CREATE DATABASE " + db_name + "\"", null);
            RunMysql("-u root -pMYSQL_PASSWORD_PLACEHOLDER --port=33065 " + db_name, dump_file);
        }

        private void RunMysql(string arguments, string inputFile)
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = sAppDir + @"\mysql.exe",
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = sAppDir,
                    RedirectStandardInput = inputFile != null,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            process.Start();
            if (inputFile != null)
            {
                using (FileStream input = File.OpenRead(inputFile))
                {
                    input.CopyTo(process.StandardInput.BaseStream);
                }
                process.StandardInput.Close();
            }
            process.WaitForExit();
            int exitCode = process.ExitCode;
            process.Close();
            if (exitCode != 0)
                throw new Exception("mysql.exe exited with code " + exitCode + ".");
        }

        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(fRestore));
            btnRestore = new Button();
            btnExit = new Button();
            ListBox1 = new ListBox();
            SuspendLayout();
            btnRestore.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnRestore.BackColor = Color.FromArgb(37, 37, 37);
            btnRestore.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            btnRestore.ForeColor = Color.White;
            btnRestore.Location = new Point(398, 27);
            btnRestore.Name = "btnRestore";
            btnRestore.Size = new Size(103, 38);
            btnRestore.TabIndex = 2;
            btnRestore.Text = "Restore Data";
            btnRestore.TextImageRelation = TextImageRelation.ImageBeforeText;
            btnRestore.UseVisualStyleBackColor = false;
            btnExit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnExit.BackColor = Color.FromArgb(37, 37, 37);
            btnExit.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            btnExit.ForeColor = Color.White;
            btnExit.Location = new Point(398, 74);
            btnExit.Name = "btnExit";
            btnExit.Size = new Size(103, 38);
            btnExit.TabIndex = 3;
            btnExit.Text = "Exit";
            btnExit.UseVisualStyleBackColor = false;
            ListBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            ListBox1.Font = new Font("Courier New", 11.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            ListBox1.FormattingEnabled = true;
            ListBox1.ItemHeight = 17;
            ListBox1.Location = new Point(8, 8);
            ListBox1.Name = "ListBox1";
            ListBox1.Size = new Size(389, 310);
            ListBox1.TabIndex = 4;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(176, 139, 226);
            ClientSize = new Size(503, 328);
            Controls.Add(ListBox1);
            Controls.Add(btnExit);
            Controls.Add(btnRestore);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "fRestore";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Telly Restore Data";
            ResumeLayout(false);
        }

        internal virtual Button btnRestore
        {
            get
            {
                return _btnRestore;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_btnRestore != null)
                    _btnRestore.Click -= btnRestore_Click;
                _btnRestore = value;
                if (_btnRestore != null)
                    _btnRestore.Click += btnRestore_Click;
            }
        }

        internal virtual Button btnExit
        {
            get
            {
                return _btnExit;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_btnExit != null)
                    _btnExit.Click -= btnExit_Click;
                _btnExit = value;
                if (_btnExit != null)
                    _btnExit.Click += btnExit_Click;
            }
        }

        internal virtual ListBox ListBox1
        {
            get
            {
                return _ListBox1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _ListBox1 = value;
            }
        }
    }
}
