/*
 * Checks a user ID and mail address against a per-ID XML file via XMLFromURL.LicenseCheck. On
 * success it writes the ID, holder name and mail into MainForm's static registration fields and
 * closes. A failed check or cancel sets MainForm.RegistrationFlag false, and a failed check keeps
 * the dialog open with a warning. Form-level key preview maps Enter and Escape to the two buttons.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ApplicationRelay;
using ReadXMLFromURL;

namespace QRCodeGenerator {
	// ユーザー登録ダイアログのためのクラス
	public class RegistrationDialog : Form {

		// クラス変数
		string OrderpageURL;			// ソフトウェア購入ページのURL
		string RegistrationXMLDirectory;	// ユーザー登録用XMLが存在するサーバ上のディレクトリ
		string RegistrationXMLURL;		// ユーザー登録用XMLのURL
		
		// コンストラクタ
		public RegistrationDialog(string orderpage,
					  string registration_xml){
			
			this.OrderpageURL = orderpage;
			// The ID and ".xml" are appended with no separator, so this value must end with one; a
			// directory ending "reg/" and ID "A123" give "reg/A123.xml".
			this.RegistrationXMLDirectory = registration_xml;
			
			InitializeComponent();
		}
		
		// ユーザーIDとメールアドレスをチェックし、登録処理を行うハンドラ
		void enterButton_Click(object sender, EventArgs e){
			
			// These start empty because ref arguments must be assigned before the call.
			string license_holder = "";
			string error_title = "";
			string error_detail = "";
			
			// XMLのURLを生成する
			this.RegistrationXMLURL = RegistrationXMLDirectory + licenseTextBox.Text + ".xml";
			
			// XMLからユーザーIDとメールアドレスをチェックする
			if (XMLFromURL.LicenseCheck(RegistrationXMLURL, mailTextBox.Text, 
						    ref license_holder,
						    ref error_title,
						    ref error_detail)) {
				
				// メインフォームのフィールドを更新して閉じる
				MainForm.RegistrationFlag = true;
				MainForm.RegistrationID   = licenseTextBox.Text;
				// The holder name comes from the XML, not from user input.
				MainForm.RegistrationName = license_holder;
				MainForm.RegistrationMail = mailTextBox.Text;
				
				this.Close();
				this.Dispose();
				
			}
			
			// 認証NG時はメッセージボックスを表示
			else {
				
				// The dialog stays open here so the user can correct the entries and retry.
				MainForm.RegistrationFlag = false;
				
				MessageBox.Show(error_detail,
						error_title,
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
			}
		}
		
		// ソフトウェア購入画面へのリンクラベルハンドラ
		void linkLabel_Clicked(object sender, LinkLabelLinkClickedEventArgs e) {
			linkLabel.LinkVisited = true;
			CallApplication.OpenDefaultBrowser(OrderpageURL);
		}
		
		// キャンセルボタンのハンドラ
		void cancelButton_Click(object sender, EventArgs e){
			
			MainForm.RegistrationFlag = false;
			
			this.Close();
			this.Dispose();
		}
		
		// ショートカットキーのハンドラ
		void DialogKeyDown(object sender, KeyEventArgs e){
			
			// ENTER KEY
			if ( e.KeyData == Keys.Return ) {
				
				// ユーザーID
				// メールアドレス
				if ( licenseTextBox.Focused || mailTextBox.Focused ){
					// Enter registers only while a text box has focus.
					enterButton.PerformClick();
				}
			}
			
			// ESC KEY
			else if ( e.KeyData == Keys.Escape ) {
				// Escape cancels from any control because KeyPreview routes keys to the form
				// first.
				cancelButton.PerformClick();
			}
		}
		
		// 開放化
		protected override void Dispose(bool disposing) {
			// The components container is created in InitializeComponent, so it can still be null
			// here.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/* ===========================================================================*/
		// ダイアログウィジットの初期化
		/* ===========================================================================*/
		
		// ウィジットと定数
		private System.ComponentModel.IContainer components;
		private Label     licenseLabel;
		private TextBox   licenseTextBox;
		private Label     mailLabel;
		private TextBox   mailTextBox;
		private LinkLabel linkLabel;
		private Button    enterButton;
		private Button    cancelButton;
		
		// ダイアログウィジットの初期化
		private void InitializeComponent() {
			
			this.components  = new Container();
			
			this.licenseLabel = new Label();
			this.licenseTextBox = new TextBox();
			this.mailLabel      = new Label();
			this.mailTextBox    = new TextBox();
			this.linkLabel              = new LinkLabel();
			this.enterButton   = new Button();
			this.cancelButton  = new Button();
			
			this.SuspendLayout();
			
			this.licenseLabel.Name = "licenseLabel";
			this.licenseLabel.AutoSize = false;
			this.licenseLabel.Size = new System.Drawing.Size(62,14);
			this.licenseLabel.Font = new System.Drawing.Font("MS UI Gothic", 
									 9.75f, 
									 System.Drawing.FontStyle.Regular);
			this.licenseLabel.Text = "ユーザーID";
			this.licenseLabel.Location = new System.Drawing.Point(7,12);
			this.licenseLabel.TabIndex = 0;
			
			this.licenseTextBox.Name = "licenseTextBox";
			this.licenseTextBox.Multiline = false;
			this.licenseTextBox.AutoSize = false;
			this.licenseTextBox.Size = new System.Drawing.Size(150,20);
			this.licenseTextBox.Font = new System.Drawing.Font("MS UI Gothic", 
									   9.75f, 
									   System.Drawing.FontStyle.Regular);
			this.licenseTextBox.Text = "";
			this.licenseTextBox.ImeMode = ImeMode.Off;
			this.licenseTextBox.Location = new System.Drawing.Point(90,9);
			this.licenseTextBox.TabIndex = 1;
			
			this.mailLabel.Name = "mailLabel";
			this.mailLabel.AutoSize = false;
			this.mailLabel.Size = new System.Drawing.Size(77,14);
			this.mailLabel.Font = new System.Drawing.Font("MS UI Gothic", 
								      9.75f, 
								      System.Drawing.FontStyle.Regular);
			this.mailLabel.Text = "メールアドレス";
			this.mailLabel.Location = new System.Drawing.Point(7,42);
			this.mailLabel.TabIndex = 2;
			
			this.mailTextBox.Name = "mailTextBox";
			this.mailTextBox.Multiline = false;
			this.mailTextBox.AutoSize = false;
			this.mailTextBox.Size = new System.Drawing.Size(150,20);
			this.mailTextBox.Font = new System.Drawing.Font("MS UI Gothic", 
									9.75f, 
									System.Drawing.FontStyle.Regular);
			this.mailTextBox.Text = "";
			this.mailTextBox.ImeMode = ImeMode.Off;
			this.mailTextBox.Location = new System.Drawing.Point(90,39);
			this.mailTextBox.TabIndex = 3;
			
			this.linkLabel.Name = "linkLabel";
			this.linkLabel.AutoSize = false;
			this.linkLabel.Size = new System.Drawing.Size(135,14);
			this.linkLabel.Font = new System.Drawing.Font("MS UI Gothic", 
								      9.75f, 
								      System.Drawing.FontStyle.Regular);
			this.linkLabel.Text = "ソフトウェア購入ページへ";
			this.linkLabel.Location = new System.Drawing.Point(90,67);
			this.linkLabel.TabStop = true;
			this.linkLabel.TabIndex = 4;
			this.linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel_Clicked);
			
			this.enterButton.Name = "enterButton";
			this.enterButton.AutoSize = false;
			this.enterButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.enterButton.Size = new System.Drawing.Size(80,24);
			this.enterButton.UseVisualStyleBackColor = true;
			this.enterButton.Font = new System.Drawing.Font("MS UI Gothic",
									9.75f,
									System.Drawing.FontStyle.Regular);
			this.enterButton.Text = "登録";
			this.enterButton.Location = new System.Drawing.Point(246,7);
			this.enterButton.TabIndex = 5;
			this.enterButton.Click += new System.EventHandler(this.enterButton_Click);
			
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.AutoSize = false;
			this.cancelButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.cancelButton.Size = new System.Drawing.Size(80,24);
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Font = new System.Drawing.Font("MS UI Gothic",
									 9.75f, 
									 System.Drawing.FontStyle.Regular);
			this.cancelButton.Text = "ｷｬﾝｾﾙ";
			this.cancelButton.Location = new System.Drawing.Point(246,37);
			this.cancelButton.TabIndex = 6;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			
			this.ClientSize = new System.Drawing.Size(333,88);
			this.Controls.Add(this.licenseLabel);
			this.Controls.Add(this.licenseTextBox);
			this.Controls.Add(this.mailLabel);
			this.Controls.Add(this.mailTextBox);
			this.Controls.Add(this.linkLabel);
			this.Controls.Add(this.enterButton);
			this.Controls.Add(this.cancelButton);
			this.Text = "ユーザー登録";
			this.Name = "RegistrationDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			
			this.KeyPreview = true;
			this.KeyDown += new KeyEventHandler(DialogKeyDown);
			
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
