/*
 * Records an animation from a project file into an AVI file. Choosing or dropping an input path
 * reloads the project and fills the animation list. The record button checks the inputs, reloads
 * the file, queues the chosen animation, opens the AviWriter and starts a BackgroundWorker. The
 * worker only paces the job: every 50 ms it reports progress, and each ProgressChanged renders and
 * records one frame on the UI thread until the frame limit, an error or a cancel stops it.
 * RunWorkerCompleted then flushes audio, closes the writer and re-enables the controls.
 */
namespace Rendering
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Text;

	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	using App.Capture;
	using Core;
	using Geometry;

	using Rendering;
	using Graphics;

	using Microsoft.DirectX.DirectSound;
	using Microsoft.DirectX.Direct3D;
	using System.Drawing.Imaging;
	using System.Threading;

	class AviSettingsDialog : Form
	{
		/// <summary>
		/// 設定ダイアログ
		/// </summary>
		/// <param name="renderer">描画に使うレンダラー</param>
		public AviSettingsDialog(D3DRenderer renderer)
		{
			//	初期化
			this.renderer = renderer;
			InitializeComponent();

			//	録画周りの初期化
			nudRecFrame.Maximum = new decimal(int.MaxValue);
			nudRecFrame.Minimum = new decimal(0);
			// The platform binds DirectSound to this form, and the session runs projects on that
			// platform.
			platform = new RenderingPlatform(renderer.GraphicsDevice, this);
			session = new SessionController(platform, null, new RenderStateSetter());
			Mixer = new AudioMixer();
			aviWriter = new AviWriter();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region 読み取り専用プロパティ

		/// <summary>
		/// 録画に使う音声ミキサー
		/// </summary>
		public AudioMixer Mixer
		{
			get { return mixer; }
			private set { mixer = value; }
		}

		#region 背景色
		/// <summary>
		/// 背景色 (ARGB)
		/// </summary>
		public int BackColorArgb {
			// After FormClosed sets session to null this returns 0.
			get
			{
				if (session != null)
				{
					// Passed to Render each frame.
					return session.CurrentColor.ArgbValue;
				}
				return 0;
			}
		}
		#endregion

		#endregion

		#region プライベートメソッド

		/// <summary>
		/// コントロールの作成と初期化
		/// </summary>
		private void InitializeComponent()
		{
			//	初期化
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AviSettingsDialog));
			cbSelectAnim = new System.Windows.Forms.ComboBox();
			label1 = new System.Windows.Forms.Label();
			btRec = new System.Windows.Forms.Button();
			btEnd = new System.Windows.Forms.Button();
			label2 = new System.Windows.Forms.Label();
			ofd = new System.Windows.Forms.OpenFileDialog();
			tbFilePath = new System.Windows.Forms.TextBox();
			btSelectFile = new System.Windows.Forms.Button();
			label3 = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			tbOutPath = new System.Windows.Forms.TextBox();
			btSelectOut = new System.Windows.Forms.Button();
			save = new System.Windows.Forms.SaveFileDialog();
			backgroundWorker = new System.ComponentModel.BackgroundWorker();
			label5 = new System.Windows.Forms.Label();
			nudRecFrame = new System.Windows.Forms.NumericUpDown();
			選択 = new System.Windows.Forms.GroupBox();
			設定 = new System.Windows.Forms.GroupBox();
			cbAudio = new System.Windows.Forms.CheckBox();
			cbVideo = new System.Windows.Forms.CheckBox();
			btRecCancel = new System.Windows.Forms.Button();
			nudFrameRate = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.nudRecFrame)).BeginInit();
			this.選択.SuspendLayout();
			this.設定.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudFrameRate)).BeginInit();
			this.SuspendLayout();
			// 
			// cbSelectAnim
			// 
			this.cbSelectAnim.FormattingEnabled = true;
			this.cbSelectAnim.Location = new System.Drawing.Point(8, 78);
			this.cbSelectAnim.Name = "cbSelectAnim";
			this.cbSelectAnim.Size = new System.Drawing.Size(194, 20);
			this.cbSelectAnim.TabIndex = 2;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 61);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(66, 12);
			this.label1.TabIndex = 3;
			this.label1.Text = "アニメーション";
			// 
			// btRec
			// 
			this.btRec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btRec.Location = new System.Drawing.Point(217, 256);
			this.btRec.Name = "btRec";
			this.btRec.Size = new System.Drawing.Size(75, 23);
			this.btRec.TabIndex = 4;
			this.btRec.Text = "動画作成";
			this.btRec.UseVisualStyleBackColor = true;
			this.btRec.Click += new System.EventHandler(this.制作_Click);
			// 
			// btEnd
			// 
			this.btEnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btEnd.Location = new System.Drawing.Point(298, 256);
			this.btEnd.Name = "btEnd";
			this.btEnd.Size = new System.Drawing.Size(75, 23);
			this.btEnd.TabIndex = 5;
			this.btEnd.Text = "終了";
			this.btEnd.UseVisualStyleBackColor = true;
			this.btEnd.Click += new System.EventHandler(this.btEnd_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 15);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 12);
			this.label2.TabIndex = 6;
			this.label2.Text = "アニメーションファイル";
			// 
			// ofd
			// 
			this.ofd.DefaultExt = "pra";
			this.ofd.Filter = "pra ファイル(*.pra)|*.pra|全てのファイル(*.*)|*.*";
			this.ofd.Title = "PlaneRunnerデータを選択して下さい";
			// 
			// tbFilePath
			// 
			this.tbFilePath.AllowDrop = true;
			this.tbFilePath.Location = new System.Drawing.Point(8, 30);
			this.tbFilePath.Name = "tbFilePath";
			this.tbFilePath.Size = new System.Drawing.Size(317, 19);
			this.tbFilePath.TabIndex = 7;
			this.tbFilePath.TextChanged += new System.EventHandler(this.tbFilePath_TextChanged);
			this.tbFilePath.DragEnter += new System.Windows.Forms.DragEventHandler(this.tbFilePath_DragEnter);
			this.tbFilePath.DragDrop += new System.Windows.Forms.DragEventHandler(this.tbFilePath_DragDrop);
			// 
			// btSelectFile
			// 
			this.btSelectFile.Location = new System.Drawing.Point(331, 30);
			this.btSelectFile.Name = "btSelectFile";
			this.btSelectFile.Size = new System.Drawing.Size(19, 19);
			this.btSelectFile.TabIndex = 8;
			this.btSelectFile.Text = "▼";
			this.btSelectFile.UseVisualStyleBackColor = true;
			this.btSelectFile.Click += new System.EventHandler(this.btSelectFile_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(6, 61);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(69, 12);
			this.label3.TabIndex = 9;
			this.label3.Text = "フレームレート";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 15);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(63, 12);
			this.label4.TabIndex = 11;
			this.label4.Text = "動画ファイル";
			// 
			// tbOutPath
			// 
			this.tbOutPath.Location = new System.Drawing.Point(8, 30);
			this.tbOutPath.Name = "tbOutPath";
			this.tbOutPath.Size = new System.Drawing.Size(317, 19);
			this.tbOutPath.TabIndex = 12;
			this.tbOutPath.TextChanged += new System.EventHandler(this.tbOutPath_TextChanged);
			// 
			// btSelectOut
			// 
			this.btSelectOut.Location = new System.Drawing.Point(331, 30);
			this.btSelectOut.Name = "btSelectOut";
			this.btSelectOut.Size = new System.Drawing.Size(19, 19);
			this.btSelectOut.TabIndex = 13;
			this.btSelectOut.Text = "▼";
			this.btSelectOut.UseVisualStyleBackColor = true;
			this.btSelectOut.Click += new System.EventHandler(this.btSelectOut_Click);
			// 
			// save
			// 
			this.save.DefaultExt = "avi";
			this.save.Filter = "avi ファイル|*.avi|全てのファイル|*.*";
			this.save.Title = "出力ファイル名を指定して下さい";
			// 
			// backgroundWorker
			// 
			this.backgroundWorker.WorkerReportsProgress = true;
			this.backgroundWorker.WorkerSupportsCancellation = true;
			this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
			this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
			this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(216, 61);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(78, 12);
			this.label5.TabIndex = 14;
			this.label5.Text = "録画フレーム数";
			// 
			// nudRecFrame
			// 
			this.nudRecFrame.Location = new System.Drawing.Point(218, 79);
			this.nudRecFrame.Name = "nudRecFrame";
			this.nudRecFrame.Size = new System.Drawing.Size(86, 19);
			this.nudRecFrame.TabIndex = 15;
			// 
			// groupBox1
			// 
			this.選択.Controls.Add(this.label2);
			this.選択.Controls.Add(this.nudRecFrame);
			this.選択.Controls.Add(this.tbFilePath);
			this.選択.Controls.Add(this.label5);
			this.選択.Controls.Add(this.btSelectFile);
			this.選択.Controls.Add(this.label1);
			this.選択.Controls.Add(this.cbSelectAnim);
			this.選択.Location = new System.Drawing.Point(12, 12);
			this.選択.Name = "groupBox1";
			this.選択.Size = new System.Drawing.Size(362, 115);
			this.選択.TabIndex = 16;
			this.選択.TabStop = false;
			this.選択.Text = "入力設定";
			// 
			// groupBox2
			// 
			this.設定.Controls.Add(this.nudFrameRate);
			this.設定.Controls.Add(this.cbAudio);
			this.設定.Controls.Add(this.cbVideo);
			this.設定.Controls.Add(this.label4);
			this.設定.Controls.Add(this.tbOutPath);
			this.設定.Controls.Add(this.btSelectOut);
			this.設定.Controls.Add(this.label3);
			this.設定.Location = new System.Drawing.Point(11, 133);
			this.設定.Name = "groupBox2";
			this.設定.Size = new System.Drawing.Size(362, 110);
			this.設定.TabIndex = 17;
			this.設定.TabStop = false;
			this.設定.Text = "出力設定";
			// 
			// cbAudio
			// 
			this.cbAudio.AutoSize = true;
			this.cbAudio.Checked = true;
			this.cbAudio.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbAudio.Location = new System.Drawing.Point(165, 77);
			this.cbAudio.Name = "cbAudio";
			this.cbAudio.Size = new System.Drawing.Size(48, 16);
			this.cbAudio.TabIndex = 15;
			this.cbAudio.Text = "音声";
			this.cbAudio.UseVisualStyleBackColor = true;
			// 
			// cbVideo
			// 
			this.cbVideo.AutoSize = true;
			this.cbVideo.Checked = true;
			this.cbVideo.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbVideo.Location = new System.Drawing.Point(111, 77);
			this.cbVideo.Name = "cbVideo";
			this.cbVideo.Size = new System.Drawing.Size(48, 16);
			this.cbVideo.TabIndex = 14;
			this.cbVideo.Text = "画像";
			this.cbVideo.UseVisualStyleBackColor = true;
			// 
			// btRecCancel
			// 
			this.btRecCancel.Enabled = false;
			this.btRecCancel.Location = new System.Drawing.Point(23, 256);
			this.btRecCancel.Name = "btRecCancel";
			this.btRecCancel.Size = new System.Drawing.Size(75, 23);
			this.btRecCancel.TabIndex = 18;
			this.btRecCancel.Text = "キャンセル";
			this.btRecCancel.UseVisualStyleBackColor = true;
			this.btRecCancel.Click += new System.EventHandler(this.btRecCancel_Click);
			// 
			// nudFrameRate
			// 
			this.nudFrameRate.Location = new System.Drawing.Point(9, 76);
			this.nudFrameRate.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
			this.nudFrameRate.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudFrameRate.Name = "nudFrameRate";
			this.nudFrameRate.Size = new System.Drawing.Size(78, 19);
			this.nudFrameRate.TabIndex = 16;
			this.nudFrameRate.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
			// 
			// AviSettingDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(385, 291);
			this.Controls.Add(this.btRecCancel);
			this.Controls.Add(this.設定);
			this.Controls.Add(this.選択);
			this.Controls.Add(this.btEnd);
			this.Controls.Add(this.btRec);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AviSettingDialog";
			this.Text = "PraToAvi";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AviSettingDialog_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.nudRecFrame)).EndInit();
			this.選択.ResumeLayout(false);
			this.選択.PerformLayout();
			this.設定.ResumeLayout(false);
			this.設定.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudFrameRate)).EndInit();
			this.ResumeLayout(false);

        }

		/// <summary>
		/// 各パーツの有効状態を切り替える。
		/// </summary>
		/// <param name="enabled">有効にするか</param>
		private void SetControlsEnabled(bool enabled)
		{
			// Only top-level controls are toggled; disabling the two group boxes disables the
			// controls inside them as well.
			foreach (System.Windows.Forms.Control control in this.Controls)
			{
				control.Enabled = enabled;
			}

			// The cancel button is in Controls too, so it is set after the loop to the opposite
			// state: enabled only while recording.
			this.btRecCancel.Enabled = !enabled;

		}

		/// <summary>
		/// このダイアログが走っているときにキャプション表示する。
		/// </summary>
		/// <returns>キャプション</returns>
		private string MakeCaption()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			string inPath = tbFilePath.Text;
			// An input path ending in a.pra with an empty output path gives the caption
			// "a.pra->???.avi".
			sb.Append(String.IsNullOrEmpty(inPath) ? "???.pra" : System.IO.Path.GetFileName(inPath));

			sb.Append("->");
			string outPath = tbOutPath.Text;
			sb.Append(String.IsNullOrEmpty(outPath) ? "???.avi" : System.IO.Path.GetFileName(outPath));

			return sb.ToString();
		}

        #endregion


        #region メンバ変数

        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox cbSelectAnim;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btRec;
		private System.Windows.Forms.Button btEnd;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.OpenFileDialog ofd;
		private System.Windows.Forms.TextBox tbFilePath;
		private System.Windows.Forms.Button btSelectFile;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tbOutPath;
		private System.Windows.Forms.Button btSelectOut;
		private System.Windows.Forms.SaveFileDialog save;
		private System.ComponentModel.BackgroundWorker backgroundWorker;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown nudRecFrame;
		private System.Windows.Forms.GroupBox 選択;
		private System.Windows.Forms.GroupBox 設定;
		private System.Windows.Forms.Button btRecCancel;
		private CheckBox cbAudio;
		private CheckBox cbVideo;
		private NumericUpDown nudFrameRate;

		private SessionController session;
		private RenderingPlatform platform;
		private D3DRenderer renderer;
		private bool hasError;
		private int recordedFrames;
		private AudioMixer mixer;
		private AviWriter aviWriter = new AviWriter();

		#endregion

		#region 録画周りのメソッド	//

        /// <summary>
        /// 入力されたファイルが正しいか調べてロードする
        /// </summary>
        /// <param name="path">調べるファイルのパス</param>
        /// <returns>チェック結果</returns>
        private bool LoadAnimationFile(string path)
        {
            // The session and list are cleared before the existence check, so a missing file
            // leaves nothing to choose.
            session.ResetProject();
            cbSelectAnim.Items.Clear();
            this.Text = MakeCaption();
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                Mixer.ReleaseChannels();
                System.Environment.CurrentDirectory = Path.GetDirectoryName(path);
                session.OpenSource(tbFilePath.Text, String.Empty);
                // Loading is driven synchronously: Update(0) repeats until IsSourceOpen turns
                // false.
                while (session.IsSourceOpen)
                {
                    session.Update(0);
                }
                session.CurrentProject.Instruments.AllMatch(AddAnimationName);
                // Setting index 0 on an empty list throws, so a file with no animations is
                // reported as a load failure.
                cbSelectAnim.SelectedIndex = 0;
            }
            catch (Exception)
            {
                MessageBox.Show("ファイルのロードに失敗しました。");
                session.CloseSource();
                return false;
            }
            return true;
        }

		/// <summary>
		/// 1フレーム分アニメーションと音声を進める
		/// </summary>
		private void RecordFrame()
		{
			if (session == null)
			{
				return;
			}
			// The first frame advances by zero so recording starts exactly at time 0; frame n
			// starts at n * 1000 / rate whole ms, so time stays within 1 ms of the video's clock.
			int rate = (int)nudFrameRate.Value;
			// At 30 fps frame 1 gets 33 - 0 = 33 ms, frame 2 gets 66 - 33 = 33 and frame 3 gets
			// 100 - 66 = 34, so three frames total exactly 100 ms.
			int elapsed = recordedFrames == 0 ? 0 : recordedFrames * 1000 / rate - (recordedFrames - 1) * 1000 / rate;
			// Playback is started and stopped around one Update, so each frame advances the
			// project by exactly elapsed ms, and the mixer by the same span.
			session.StartPlayback();
			session.Update(elapsed);
			session.Stop();
			Mixer.Mix(elapsed);
		}
        #endregion

        #region イベントハンドラ

        /// <summary>
        /// ダイアログ終了時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AviSettingDialog_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Resources are released here rather than in Dispose; the writer is closed last, after
			// the mixer drops its channels.
			if (session != null)
			{
				session.ResetProject();
				session = null;
			}
			if (platform != null)
			{
				platform.Shutdown();
				platform = null;
			}
			Mixer.ReleaseChannels();
			aviWriter.Close();
		}

		private void btSelectFile_Click(object sender, EventArgs e)
		{
			if (ofd.ShowDialog() == DialogResult.OK)
			{
				// 同変数への値の渡し方が分からないのでTextChangedイベントに押し付けました
				String path = ofd.FileName;

				// Clearing first forces TextChanged even when the same path is picked again; the
				// empty text's load fails quietly and leaves the box empty before the real path
				// loads.
				tbFilePath.Text = String.Empty;
				tbFilePath.Text = path;

				//　同じフォルダにあるファイルは、フルパスで指定する必要がないので、
				//　カレントディレクトリを指定したオブジェクトのある場所にしました。
				String dir = Path.GetDirectoryName(path);
                if (Directory.Exists(dir))
                {
                    System.Environment.CurrentDirectory = dir;            
                }
            }
		}

		private void btSelectOut_Click(object sender, System.EventArgs e)
		{
			save.ShowDialog();
			tbOutPath.Text = save.FileName;
		}

		private void 制作_Click(object sender, System.EventArgs e)
		{
			if (String.IsNullOrEmpty(tbFilePath.Text))
			{
				MessageBox.Show("入力ファイルを設定して下さい");
				return;
			}
			if (cbSelectAnim.SelectedItem == null)
			{
				MessageBox.Show("アニメーションを指定して下さい");
				return;
			}

			if (String.IsNullOrEmpty(tbOutPath.Text))
			{
				MessageBox.Show("出力パスを設定して下さい");
				return;
			}

			if (nudRecFrame.Value <= 0)
			{
				MessageBox.Show("０フレームの動画は作成できません。");
				return;
			}

			// The name is saved because LoadAnimationFile clears the list; it is checked and
			// selected again after the reload.
			String RecordAnimName = (String)cbSelectAnim.SelectedItem;

			if (!LoadAnimationFile(tbFilePath.Text))
			{
				tbFilePath.Text = String.Empty;
				return;
			}

			if (!cbSelectAnim.Items.Contains(RecordAnimName))
			{
				MessageBox.Show("指定されたアニメーションがありません。");
				return;
			}
			cbSelectAnim.SelectedItem = RecordAnimName;
			// A writer left open by an earlier run is closed before it is reopened on the output
			// path.
			if (aviWriter.IsOpen)
			{
				aviWriter.Close();
			}
			session.CurrentProject.Queue((String)cbSelectAnim.SelectedItem);
			session.CurrentProject.Timeline.Position = 0;
			// The song's frame size is used both for the render target and for the video stream.
			Vector2 size = session.CurrentProject.Song.FrameSize;
			System.Drawing.Size size2 = new System.Drawing.Size((int)size.X, (int)size.Y);
			renderer.ResizeTarget(size2);

			uint rate = (uint)nudFrameRate.Value;
			try
			{
				if (cbVideo.Checked && cbAudio.Checked)
				{
					// Audio is written with sample rate 44100, 2 channels and 16 bits per sample.
					aviWriter.Open(tbOutPath.Text, rate, size2, 44100, 2, 16);
				}
				else if (cbVideo.Checked)
				{
					aviWriter.Open(tbOutPath.Text, rate, size2);
				}
				else if (cbAudio.Checked)
				{
					aviWriter.Open(tbOutPath.Text, 44100, 2, 16);
				}
				else
				{
					MessageBox.Show("画像か音声どちらかにチェックを入れてください。");
					return;
				}

				if (!aviWriter.PrepareStreams())
				{//録画開始できず
					return;
				}
			}
			catch (Exception)
			{
				MessageBox.Show("ストリームの作成に失敗しました。\n選択された圧縮ストリームはサポートされていない可能性があります。");
				return;
			}

			// With audio unchecked AudioStream is null, so the mixer gets no sink.
			Mixer.OutputSink = aviWriter.AudioStream;

			recordedFrames = 0;
			hasError = false;

			//　処理中にアプリケーション変更した時用　念のため。
            System.Environment.CurrentDirectory = Path.GetDirectoryName(tbFilePath.Text);

			SetControlsEnabled(false);

			//録画開始
			backgroundWorker.RunWorkerAsync();
		}

		private void btEnd_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void btRecCancel_Click(object sender, EventArgs e)
		{
			// When nothing is recording the controls come back at once; otherwise
			// RunWorkerCompleted restores them after the cancel takes effect.
			this.btRecCancel.Enabled = false;
			if (backgroundWorker.IsBusy)
			{
				backgroundWorker.CancelAsync();
			}
			else
			{
				SetControlsEnabled(true);
			}
		}

		#region ドラッグアンドドロップでファイルの登録
		private void tbFilePath_DragDrop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				return;
			}
			string[] paths = (String[])e.Data.GetData(DataFormats.FileDrop);
			if (paths.Length <= 0)
			{
				return;
			}
			tbFilePath.Text = String.Empty;
			tbFilePath.Text = paths[0];
		}

		private void tbFilePath_DragEnter(object sender, DragEventArgs e)
		{
			// Any drag is accepted here; DragDrop ignores data that isn't a file list and uses
			// only the first file.
			e.Effect = DragDropEffects.Move;
		}
		#endregion
		#region パス変更による画面系統操作
		private void tbFilePath_TextChanged(object sender, System.EventArgs e)
		{
			//　パスが変わったらアニメの再読み込み
			if (!LoadAnimationFile(tbFilePath.Text))
			{
				// Clearing the box raises TextChanged again with an empty path, which fails to
				// load and changes nothing.
				tbFilePath.Text = String.Empty;
			}
		}

		private void tbOutPath_TextChanged(object sender, EventArgs e)
		{
			this.Text = MakeCaption();
		}
		#endregion

		private bool AddAnimationName(int index, PageEntry anim)
		{
			cbSelectAnim.Items.Add(anim.Name);
			return true;
		}

        #region 録画周りのイベント
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // IsBusy stays true while this handler runs, so the loop ends only through the
            // cancellation check.
            while (backgroundWorker.IsBusy)
            {
                //キャンセルされてますか？
                if (backgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                // Each report makes ProgressChanged record one frame on the UI thread, so at most
                // one frame is recorded per 50 ms sleep.
                backgroundWorker.ReportProgress(1);

                //背景とかのために寝て過ごす
                Thread.Sleep(50);
                Application.DoEvents();
            }
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            //エラー？　エラー？
            if (hasError)
            {
                return;
            }

            //終了条件
            if (session.CurrentProject.Timeline.FrameIndex > (int)nudRecFrame.Value)
            {
                return;
            }

            try
            {
                //フレームを描画して録画する
                renderer.Render(BackColorArgb, aviWriter, RecordFrame);
                // The count rises only after Render succeeds, so a failed frame is not counted.
                ++recordedFrames;
                if (session.CurrentProject.Timeline.FrameIndex > (int)nudRecFrame.Value)
                {
                    backgroundWorker.CancelAsync();
                }
            }
            catch (Exception)
            {
                hasError = true;
                backgroundWorker.CancelAsync();
            }

            // Elapsed seconds come from frames divided by the frame rate.
            System.TimeSpan elapsed = new System.TimeSpan(0, 0, 0, recordedFrames / (int)nudFrameRate.Value);

            // Frames are divided by the rate as integers, so only whole seconds show: 45 frames at
            // 30 fps display 00:00:01.
            this.Text = String.Concat(MakeCaption(), " Frame : ", recordedFrames, " : ", elapsed.ToString());
        }

        /// <summary>
        /// Runs once the worker stops for any reason; Flush comes before Close so the audio stream
        /// the mixer writes to still exists.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //AVIとストリームを片付ける
            Mixer.Flush();
            aviWriter.Close();
            //ここまで

            SetControlsEnabled(true);

            //終了条件判定
            if (hasError)
            {
                MessageBox.Show("録画中にエラーが発生しました。使用するファイルが存在するか確認して下さい。");
            }
            else
            {
                MessageBox.Show("録画が終了しました。");
            }
        }
        #endregion

        #endregion

    }
}
