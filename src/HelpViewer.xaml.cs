/*
 * Copies the embedded XPS release notes to a temp file, opens it as a package and shows its fixed
 * document sequence in the viewer; closing the window closes and unregisters the package and
 * deletes the file.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Reflection;
using System.Windows;
using System.Windows.Xps.Packaging;

namespace NorraTia
{
    /// <summary>
    /// HelpViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class HelpViewer : Window
    {
        //ヘルプファイルの一時ファイル
        private string tempFile;

        /// <summary>
        /// Set to null after cleanup, so a second DeleteTempFile call skips the package step.
        /// </summary>
        private XpsDocument helpXpsDoc;

        public HelpViewer()
        {
            InitializeComponent();

            //埋め込みのリリースノートを一時ファイルに書き出す
            tempFile = Path.GetTempFileName();
            using (Stream res = Assembly.GetExecutingAssembly().GetManifestResourceStream("NorraTia.ReleaseNotes.xps"))
            using (FileStream fs = File.Create(tempFile))
            {
                res.CopyTo(fs);
            }

            //パッケージを登録して XPS ドキュメントを開く
            Uri packageUri = new Uri(tempFile);
            // Opened read-only and registered in PackageStore under the file's URI so the
            // XpsDocument can resolve its parts through that URI.
            Package package = Package.Open(tempFile, FileMode.Open, FileAccess.Read);
            PackageStore.AddPackage(packageUri, package);
            helpXpsDoc = new XpsDocument(package, CompressionOption.Maximum, packageUri.AbsoluteUri);
            helpDoc.Document = helpXpsDoc.GetFixedDocumentSequence();
        }

        //一時ファイルを削除するメソッド
        private void DeleteTempFile()
        {
            //取得したURIのパッケージを close して削除
            if (null != helpXpsDoc)
            {
                Uri packageUri = helpXpsDoc.Uri;
                // Closing the package releases its handle on the temp file, which must happen
                // before File.Delete below.
                PackageStore.GetPackage(packageUri).Close();
                PackageStore.RemovePackage(packageUri);
            }

            //ファイルが存在していれば削除
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }

            //既存のXPSドキュメントを初期化
            helpXpsDoc = null;
        }

        //ヘルプビューワが閉じられたときに一時ファイルを削除する
        private void Window_Closed(object sender, EventArgs e)
        {
            DeleteTempFile();
        }
    }
}
