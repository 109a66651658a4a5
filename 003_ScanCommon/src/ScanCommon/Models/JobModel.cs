/*
 * Holds the current task's documents in scan order. The most recently added document is the
 * current one, so pages belong to whichever document CreateNewDocImage created last.
 */
using System.Collections.Generic;
using System.Linq;

namespace Taltatec.Vanguard.ScanCommon.Models
{
    /// <summary>
    /// The scan task in progress and its documents.
    /// </summary>
    public class JobModel
    {
        public int TaskId { get; set; }

        public string Separator { get; set; }

        public string ScannerName { get; set; }

        public List<DocImageModel> DocImages { get; } = new List<DocImageModel>();

        public DocImageModel GetCurrentDocImage()
        {
            // Null while there are no documents, for example right after Reset.
            return DocImages.LastOrDefault();
        }

        public DocImageModel CreateNewDocImage(string docNumber)
        {
            var docImage = new DocImageModel { DocumentNumber = docNumber };
            DocImages.Add(docImage);
            return docImage;
        }

        public void Reset()
        {
            // Only the documents are cleared; TaskId, Separator and ScannerName keep their values.
            DocImages.Clear();
        }
    }
}
