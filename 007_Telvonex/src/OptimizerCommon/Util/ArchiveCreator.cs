using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.Util {
    /// <summary>
    /// Class for saving a <see cref="System.IO.DirectoryInfo"/> as zip archive.
    /// </summary>
    internal class ArchiveCreator {
        [Localizable(false)]
        private const string ZipExtension = ".zip";

        /// <summary>
        /// Save <paramref name="directory"/> to a location specifiec by user.
        /// </summary>
        /// <param name="directory">Directory that should be saved.</param>
        /// <param name="defaultName">Preset name for save dialog,</param>
        /// <param name="openFolder">If true, open the folder the user have choosen.</param>
        /// <returns>Task with save result.</returns>
        public static Task<FileInfo> CreateAsync(DirectoryInfo directory, string defaultName, bool openFolder = false){
            using (var fileDialog = new SaveFileDialog(){
                Filter = Telvonex.OptimizerCommon.ResourcesCommon.ZipArchives + " | *.zip",
                FileName = defaultName+ZipExtension
            }) {

            if(DialogResult.OK == fileDialog.ShowDialog()){
                var fileName = fileDialog.FileName;
                return Task.Run(() => {
                    var resultFile = new FileInfo(fileName);
                    
                    if (resultFile.Exists)
                        resultFile.Delete();

                    ZipFile.CreateFromDirectory(directory.FullName, resultFile.FullName);
                    if (openFolder) {
                        Process.Start("explorer.exe", $"/select,\"{resultFile.FullName}\"");
                    }

                    return resultFile;
                });
            }
            else
                return Task.FromResult<FileInfo>(null);
            }
        }

      
    }
}
