/*
 * Main window of a QR code tool that draws the typed text as a QR code centered in a 320-pixel
 * preview, at a size picked from a fixed list, and saves it as bmp, gif, jpg or png. Each text or
 * size change redraws the preview and then samples its pixels. If the preview is blank, the change
 * is undone with a message, using m_TextBuffer and m_SelectedBuffer as the last accepted text and
 * list index. Registration state and the first-run date are loaded from application settings in
 * the constructor, a trial check runs on load, and the state is saved on closing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace QRCodeGenerator
{
    public class MainForm : Form
    {
        /// <summary>
        /// Registration state is kept in public statics so code outside this form can read and
        /// change it. LoadSetting fills them, SaveSetting stores them, and a true flag skips the
        /// trial check.
        /// </summary>
        public static bool RegistrationFlag = false;
        public static string RegistrationID = "";
        public static string RegistrationName = "";
        public static string RegistrationMail = "";

        /// <summary>
        /// One encoder is shared by preview drawing and saving; Form_Load sets it to QR code and
        /// jpg before any text can be entered.
        /// </summary>
        private DotNetBarcode QR = new DotNetBarcode();
        private string m_ApplicationName = "QRコード作成";
        /// <summary>
        /// Preview sizes in pixels, largest first. List box index i selects entry i, so the list
        /// items and this array must keep the same length and order, and every size fits inside the
        /// 320-pixel preview.
        /// </summary>
        private int[] m_QRCodeSizeArray = {300, 250, 200, 150, 100, 50};
        private int m_QRCodeSize = 300;
        /// <summary>
        /// Last text whose preview passed the check; it is put back when a longer text does not
        /// fit.
        /// </summary>
        private string m_TextBuffer = "";
        /// <summary>
        /// List index of the last size accepted for the current text; it is reselected when a new
        /// size cannot hold the text.
        /// </summary>
        private int m_SelectedBuffer;
        private DateTime FirstAccessDate = DateTime.Today;
        /// <summary>
        /// Set while the too-long message is shown so TextBox_TextChanged returns at once.
        /// </summary>
        private bool m_MessageBoxFlag=false;

        /********************/
        /* 以下体験版アプリ専用 */
        /********************/
        private const int TrialDays = 15;
        private const string Homepage = "https://software.example";
        private const string Supportpage = "https://software.example/shareware/qr_code_generator";
        private const string Orderpage = "https://software.example/order/payment/qr_code_generator";
        private const string RegistrationGet = "https://software.example/Registration/QRCodeGenerator/";

        private IContainer components;//Microsoft Visual C# でのコンポーネント作成に使用します。
        private SaveFileDialog m_SaveFileDialog;
        private PictureBox m_PictureBox;
        private TextBox m_TextBox;
        private ListBox m_ListBox;
        private Button m_SaveButton;
        private Button m_RegistrationButton;
        private Button m_HelpButton;

        public MainForm()
        {
            // LoadSetting sets only fields, not controls, so it can run before
            // InitializeComponent; Form_Load later reads the FirstAccessDate it sets.
            LoadSetting();
            InitializeComponent();
        }

        private void Form_Load(object sender, EventArgs e)
        {
            QR.Type = DotNetBarcode.Types.QRCode;
            QR.SaveFileType = DotNetBarcode.SaveFileTypes.jpg;

            m_ListBox.BeginUpdate();
            for(int i=0;i<m_QRCodeSizeArray.Length;i++)
            {
                m_ListBox.Items.Add( string.Format("{0}px × {0}px",m_QRCodeSizeArray[i]) );
            }
            m_ListBox.EndUpdate();
            // Selecting index 0 raises SelectedIndexChanged; with the text box still empty, the
            // handler only records 0 as the accepted index.
            m_ListBox.SetSelected(0,true);

            /********************/
            /* 以下体験版アプリ専用 */
            /********************/
            if( !LicenseChecker(FirstAccessDate,TrialDays) )
            {
                // Closing from Load ends the program when the trial check refuses to continue.
                Close();
                return;
            }

            if(RegistrationFlag)
            {
                m_RegistrationButton.Text="登録済";
                this.Text=String.Format("{0} - 登録済",Application.ProductName);
            }
            else
            {
                this.Text=String.Format("{0} - 未登録",Application.ProductName);
            }
        }

        private void Form_Closing(object sender, FormClosingEventArgs e)
        {
            SaveSetting();
        }

        private void ListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The size is taken first so a later text change uses it even while the box is empty.
            m_QRCodeSize = m_QRCodeSizeArray[m_ListBox.SelectedIndex];
            if(m_TextBox.Text=="")
            {
                m_SelectedBuffer = m_ListBox.SelectedIndex;
                return;
            }

            // Redraws at the new size, then samples the preview, where a blank preview means the
            // text does not fit. Example: with text that fits only at 300, picking 250 shows the
            // message and reselects the stored index. That reselect raises this handler again,
            // which redraws at the old size, passes the check and stores the index.
            PictureBox_ReDraw(m_TextBox.Text,m_QRCodeSize);
            if( QRCodePreviewCheck(m_QRCodeSize) ==false )
            {
                MessageBox.Show(
                    "選択したQRコードのサイズでは入力されたテキストが収まりません\r\nQRコードのサイズを元に戻します",
                    m_ApplicationName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
                m_ListBox.SetSelected(m_SelectedBuffer,true);
            }
            else
            {
                m_SelectedBuffer = m_ListBox.SelectedIndex;
            }
        }

        private void SaveButtonClick(object sender, EventArgs e)
        {
            // The save itself runs in the FileOk handler, so cancelling there keeps this dialog
            // open.
            m_SaveFileDialog.ShowDialog(this);
        }

        /// <summary>
        /// Runs when the user confirms a file name. The extension, compared in lower case, picks
        /// the image format. Any other extension shows a message and sets Cancel, which keeps the
        /// dialog open for another name.
        /// </summary>
        private void SaveFileDialog_SaveButtonClick(object sender, CancelEventArgs e)
        {
            string text = m_TextBox.Text;
            string savepath = m_SaveFileDialog.FileName;
            // A name without an extension gives an empty string here and falls to the default
            // branch.
            string extension = Path.GetExtension(savepath);

            switch(extension.ToLower())
            {
                case ".bmp":
                        QR.SaveFileType = DotNetBarcode.SaveFileTypes.bmp;
                        break;
                case ".gif":
                        QR.SaveFileType = DotNetBarcode.SaveFileTypes.gif;
                        break;
                case ".jpg":
                        QR.SaveFileType = DotNetBarcode.SaveFileTypes.jpg;
                        break;
                case ".png":
                        QR.SaveFileType = DotNetBarcode.SaveFileTypes.png;
                        break;
                default:
                        MessageBox.Show(
                            "対応していないファイル形式が指定されたため、保存できませんでした。",
                            this.Text);
                        e.Cancel = true;
                        return;
            }

            try
            {
                // Writes the current text at the selected size as both width and height. An
                // exception is only shown as a message, and the dialog still closes because Cancel
                // is not set.
                QR.Save(text,savepath,m_QRCodeSize,m_QRCodeSize);
            }
            catch(System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Whether or not saving worked, the caret moves to the end of the text and focus
                // returns to the text box.
                m_TextBox.Select(m_TextBox.Text.Length,0);
                m_TextBox.ScrollToCaret();
                m_TextBox.Focus();
            }
        }

        /// <summary>
        /// When already registered, this only shows the stored name and mail. Otherwise it opens
        /// the registration dialog and reads RegistrationFlag again afterwards, so a flag set while
        /// the modal dialog was open updates the button and title and shows a completion message.
        /// </summary>
        private void RegistrationButtonClick(object sender, System.EventArgs e)
        {
            /********************/
            /* 以下体験版アプリ専用 */
            /********************/
            if( RegistrationFlag )
            {
                MessageBox.Show(
                    "登録ユーザー名："+RegistrationName+"\r\n"+
                    "メールアドレス："+RegistrationMail,
                    "登録情報",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            RegistrationDialog dialog = new RegistrationDialog(Orderpage,RegistrationGet);
            dialog.ShowDialog();

            if( RegistrationFlag )
            {
                m_RegistrationButton.Text="登録済";
                this.Text=String.Format("{0} - 登録済",Application.ProductName);

                MessageBox.Show(
                    String.Format("{0} 様\r\nユーザー登録が完了しました。",RegistrationName),
                    "登録完了",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
            }
        }

        private void HelpButtonClick(object sender, System.EventArgs e)
        {
            HelpDialog dialog = new HelpDialog(Homepage,Supportpage);
            dialog.ShowDialog();
        }

        private void TextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Text changes are not handled while the too-long message is open.
            if( m_MessageBoxFlag )
                return;

            // Empty text disables saving, clears the stored text and removes the preview,
            // disposing the old bitmap only after it is detached.
            if(m_TextBox.Text=="")
            {
                m_SaveButton.Enabled=false;
                m_TextBuffer = "";
                Image oldImage = m_PictureBox.Image;
                m_PictureBox.Image = null;
                if(oldImage!=null)
                    oldImage.Dispose();
                m_PictureBox.Refresh();
                return;
            }
            m_SaveButton.Enabled=true;

            // The preview is drawn before the check because QRCodePreviewCheck reads the pixels of
            // the current image.
            PictureBox_ReDraw(m_TextBox.Text,m_QRCodeSize);
            if( QRCodePreviewCheck(m_QRCodeSize) )
            {
                m_TextBuffer = m_TextBox.Text;
            }
            else
            {
                // After the message, the flag is cleared and the last accepted text is put back.
                // That assignment raises this handler again, which redraws and accepts the old
                // text, or takes the empty branch if nothing was accepted yet.
                m_MessageBoxFlag=true;
                MessageBox.Show(
                    "入力しようとしているテキストが長すぎてQRコードに収まりません\r\n"+
                    "QRコードのサイズの指定をもっと大きくしてください",
                    m_ApplicationName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
                m_MessageBoxFlag=false;
                m_TextBox.Text = m_TextBuffer;
            }
        }

        /// <summary>
        /// Builds a new white bitmap the size of the preview, draws the code centered in it, then
        /// swaps it in and disposes the previous image after it is detached. Example: a 320 preview
        /// at size 300 gives offsets of 10 on each side, and size 50 gives 135.
        /// </summary>
        private void PictureBox_ReDraw(string text, int codesize)
        {
            m_PictureBox.Refresh();
            Bitmap bitmap = new Bitmap(m_PictureBox.Width, m_PictureBox.Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.FillRectangle(Brushes.White, 0, 0,bitmap.Width, bitmap.Height);

            int width_offset = (m_PictureBox.Width-codesize)/2;
            int height_offset = (m_PictureBox.Height-codesize)/2;
            QR.WriteBar( text, width_offset, height_offset, codesize, codesize ,graphics);
            graphics.Dispose();
            Image oldImage = m_PictureBox.Image;
            m_PictureBox.Image = bitmap;
            if(oldImage!=null)
                oldImage.Dispose();
        }

        /// <summary>
        /// Returns true as soon as one sampled pixel is not pure white, and false if every sample
        /// is white. It samples every second pixel in each direction over a square half the code
        /// size, starting a quarter in from the code's corner, so it covers the center. Example:
        /// size 300 gives offsets 10 and 75, so x and y run from 85 to 233 in steps of 2. It needs
        /// the preview image to be a Bitmap, which PictureBox_ReDraw provides.
        /// </summary>
        private bool QRCodePreviewCheck(int codesize)
        {
            int width_offset = (m_PictureBox.Width-codesize)/2;
            int height_offset = (m_PictureBox.Height-codesize)/2;
            int dot_offset = codesize/4;

            for(int h=0;h<(codesize/2);h+=2)
            {
                for(int w=0;w<(codesize/2);w+=2)
                {
                    Color color = ((Bitmap)m_PictureBox.Image).GetPixel(
                        width_offset+dot_offset+w,height_offset+dot_offset+h);
                    if( color.R!=255 || color.G!=255 || color.B!=255 )
                        return true;
                }
            }
            return false;
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose (disposing);
        }

        /// <summary>
        /// FilterIndex 3 is the jpg entry, matching the default file name and the jpg type set in
        /// Form_Load. The Load and FormClosing handlers are attached last.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_SaveFileDialog = new SaveFileDialog();
            this.m_PictureBox = new PictureBox();
            this.m_TextBox = new TextBox();
            this.m_ListBox = new ListBox();
            this.m_SaveButton = new Button();
            this.m_RegistrationButton = new Button();
            this.m_HelpButton = new Button();
            this.SuspendLayout();
            //
            // SaveFileDialog
            //
            this.m_SaveFileDialog.FileName = "QRCode.jpg";
            this.m_SaveFileDialog.InitialDirectory =
                Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            this.m_SaveFileDialog.Filter =
                "Bitmapファイル(*.bmp)|*.bmp|"+
                "GIFファイル(*.gif)|*.gif|"+
                "Jpegファイル(*.jpg)|*.jpg|"+
                "Pngファイル(*.png)|*.png";
            this.m_SaveFileDialog.FilterIndex = 3;
            this.m_SaveFileDialog.Title = "QRコードを保存";
            this.m_SaveFileDialog.RestoreDirectory = true;
            this.m_SaveFileDialog.OverwritePrompt = true;
            this.m_SaveFileDialog.CheckPathExists = true;
            this.m_SaveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(SaveFileDialog_SaveButtonClick);
            //
            // m_PictureBox (QRコード描画パネル)
            //
            this.m_PictureBox.Name = "PictureBox";
            this.m_PictureBox.BackColor = Color.White;
            this.m_PictureBox.Size = new System.Drawing.Size(320,320);
            this.m_PictureBox.Location = new Point(10,7);
            this.m_PictureBox.TabStop = false;
            this.m_PictureBox.Refresh();
            //
            // m_TextBox (文字列入力テキストボックス)
            //
            this.m_TextBox.Name = "TextBox";
            this.m_TextBox.AutoSize = false;
            this.m_TextBox.Multiline = true;
            this.m_TextBox.WordWrap = false;
            this.m_TextBox.ScrollBars = ScrollBars.Both;
            this.m_TextBox.Size = new System.Drawing.Size(525,150);
            this.m_TextBox.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular);
            this.m_TextBox.Text = "";
            this.m_TextBox.Location = new Point(10,332);
            this.m_TextBox.TabStop = true;
            this.m_TextBox.TabIndex = 0;
            this.m_TextBox.TextChanged += new EventHandler(TextBox_TextChanged);
            //
            //    m_ListBox (QRコードのサイズ指定リストボックス)
            //
            this.m_ListBox.Name = "ListBox";
            this.m_ListBox.AutoSize = false;
            this.m_ListBox.Size = new Size(200,262);
            this.m_ListBox.Font = new Font("MS UI Gothic", 9.75F, FontStyle.Regular);
            this.m_ListBox.MultiColumn = false;
            this.m_ListBox.ScrollAlwaysVisible = false;
            this.m_ListBox.HorizontalScrollbar = false;
            this.m_ListBox.SelectionMode = SelectionMode.One;
            this.m_ListBox.Location = new Point(335,7);
            this.m_ListBox.TabStop = true;
            this.m_ListBox.TabIndex = 1;
            this.m_ListBox.SelectedIndexChanged += new EventHandler(ListBox_SelectedIndexChanged);
            //
            //    m_SaveButton (QRコードの保存ボタン)
            //
            this.m_SaveButton.Name = "SaveButton";
            this.m_SaveButton.Size = new Size(200,24);
            this.m_SaveButton.BackColor = SystemColors.Control;
            this.m_SaveButton.Font = new Font("MS UI Gothic", 9.75F, FontStyle.Regular);
            this.m_SaveButton.Text = "保存";
            this.m_SaveButton.Location = new Point(335,274);
            this.m_SaveButton.TabStop = true;
            this.m_SaveButton.TabIndex = 2;
            this.m_SaveButton.Click += new EventHandler(SaveButtonClick);
            this.m_SaveButton.Enabled = false;
            //
            //    m_RegistrationButton (この製品を登録するためのボタン)
            //
            this.m_RegistrationButton.Name = "RegistrationButton";
            this.m_RegistrationButton.Size = new Size(98,24);
            this.m_RegistrationButton.BackColor = SystemColors.Control;
            this.m_RegistrationButton.Font = new Font("MS UI Gothic", 9.75F, FontStyle.Regular);
            this.m_RegistrationButton.Text = "登録";
            this.m_RegistrationButton.Location = new Point(335,303);
            this.m_RegistrationButton.TabStop = true;
            this.m_RegistrationButton.TabIndex = 3;
            this.m_RegistrationButton.Click += new EventHandler(RegistrationButtonClick);
            //
            //    m_HelpButton
            //
            this.m_HelpButton.Name = "HelpButton";
            this.m_HelpButton.Size = new Size(98,24);
            this.m_HelpButton.BackColor = SystemColors.Control;
            this.m_HelpButton.Font = new Font("MS UI Gothic", 9.75F, FontStyle.Regular);
            this.m_HelpButton.Text = "ヘルプ";
            this.m_HelpButton.Location = new Point(437,303);
            this.m_HelpButton.TabStop = true;
            this.m_HelpButton.TabIndex = 4;
            this.m_HelpButton.Click += new EventHandler(HelpButtonClick);
            //
            //    MainForm
            //
            this.Controls.Add(this.m_PictureBox);
            this.Controls.Add(this.m_TextBox);
            this.Controls.Add(this.m_ListBox);
            this.Controls.Add(this.m_SaveButton);
            this.Controls.Add(this.m_RegistrationButton);
            this.Controls.Add(this.m_HelpButton);
            this.ResumeLayout(false);
            this.PerformLayout();
            this.AutoScaleMode = AutoScaleMode.None;
            this.Icon = Properties.Resources.Spanner;
            this.Text = m_ApplicationName;
            this.Name = this.Text;
            this.BackColor = SystemColors.Window;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.ClientSize = new System.Drawing.Size(545, 489);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new EventHandler(Form_Load);
            this.FormClosing += new FormClosingEventHandler(Form_Closing);
        }

        /*******************************************/
        /* 製品登録を行うためのメソッド群 */
        /*******************************************/
        /* 以下体験版アプリ専用 */
        /* 製品登録ユーザー登録するには通信が必要 */
        /* メインフォームから登録情報を入手する */
        /* 登録されているかどうかのフラグチェック */
        /*******************************************/
        [Conditional("DEBUG")]
        private void ResetLicense()
        {
            // Because of the Conditional attribute, calls to this method are kept only in builds
            // that define DEBUG. On Yes it clears the registration statics and restarts the trial
            // from today, then closes the form; the cleared values are stored only when
            // SaveSetting runs.
            DialogResult result=MessageBox.Show(
                "ライセンス情報を初期化しますか？",
                "DebugMode",
                MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Warning);

            if(result==DialogResult.Yes)
            {
                RegistrationFlag=false;
                RegistrationID="";
                RegistrationName="";
                RegistrationMail="";
                FirstAccessDate = DateTime.Today;
                MessageBox.Show(
                    "登録情報を初期化しました。\r\nソフトウェアを再起動してください。",
                    "完了",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                Close();
            }
        }

        /// <summary>
        /// Returns whether the program may keep running, and registered users pass at once.
        /// Otherwise the trial ends trialdays after firstaccessdate: with 15 days, a first access
        /// on day 1 ends on day 16. Before that day the message gives the end date, on it the
        /// message asks for registration today, and after it flag becomes false.
        /// </summary>
        private bool LicenseChecker(DateTime firstaccessdate, int trialdays)
        {
            if( RegistrationFlag )
                return true;

            DateTime trialover = firstaccessdate.AddDays(trialdays);
            DateTime today = DateTime.Today;
            bool flag=true;
            string str = "このソフトウェアはシェアウェアです。\r\n";
            // Only the results -1, 0 and 1 are handled; any other comparison result shows an error
            // and refuses to run.
            switch(today.CompareTo(trialover))
            {
                case -1:
                    str += trialover.ToString("yyyy年MM月dd日までにユーザー登録してください。\r\n");
                    str += "ユーザー登録は、「登録」ボタンから行えます。\r\n";
                    break;
                case 0:
                    str += "本日中にユーザー登録してください。\r\n";
                    str += "ユーザー登録は、「登録」ボタンから行えます。\r\n";
                    break;
                case 1:
                    str += "無料で使える期間は終了しました。\r\n";
                    flag=false;
                    break;
                default:
                    MessageBox.Show(
                        "システムエラーが発生しました",
                        "エラー",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                    return false;
            }
            str += "ユーザー登録画面を表示しますか？";

            switch(MessageBox.Show(
                str,
                Application.ProductName,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question))
            {
            case DialogResult.Yes:
                // Yes starts registration through the button's click handler. An expired trial
                // then continues only if that registration set RegistrationFlag, while an
                // unexpired one continues either way.
                m_RegistrationButton.PerformClick();
                if(!flag)
                {
                    flag=RegistrationFlag;
                }
                return flag;
            case DialogResult.No:
                return flag;
            // Any other dialog result is treated as an error and refuses to run.
            default:
                MessageBox.Show(
                    "システムエラーが発生しました",
                    "エラー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return false;
            }
        }

        /// <summary>
        /// Both branches load the registration values and differ only in FirstAccessDate. It comes
        /// from settings once Initialized has been saved and is today on the first run, so the
        /// trial clock starts at the first launch.
        /// </summary>
        private void LoadSetting()
        {
            if(Properties.Settings.Default.Initialized)
            {
                RegistrationFlag = Properties.Settings.Default.RegistrationFlag;
                RegistrationID = Properties.Settings.Default.RegistrationID;
                RegistrationName = Properties.Settings.Default.RegistrationName;
                RegistrationMail = Properties.Settings.Default.RegistrationMail;
                FirstAccessDate = Properties.Settings.Default.FirstAccessDate;
            }
            else
            {
                RegistrationFlag = Properties.Settings.Default.RegistrationFlag;
                RegistrationID = Properties.Settings.Default.RegistrationID;
                RegistrationName = Properties.Settings.Default.RegistrationName;
                RegistrationMail = Properties.Settings.Default.RegistrationMail;
                FirstAccessDate = DateTime.Today;
            }
        }

        /// <summary>
        /// Called from Form_Closing. Setting Initialized makes the next LoadSetting keep the stored
        /// FirstAccessDate instead of today.
        /// </summary>
        private void SaveSetting()
        {
            Properties.Settings.Default["Initialized"]=true;
            Properties.Settings.Default.RegistrationFlag = RegistrationFlag;
            Properties.Settings.Default.RegistrationID = RegistrationID;
            Properties.Settings.Default.RegistrationName = RegistrationName;
            Properties.Settings.Default.RegistrationMail = RegistrationMail;
            Properties.Settings.Default.FirstAccessDate = FirstAccessDate;
            Properties.Settings.Default.Save();
        }
    }
}
