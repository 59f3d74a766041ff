/*
 * Finds the local file behind a file transfer. The transfer is described either by a Row whose
 * contents are FileMeta JSON or by a FileMeta with its row key, flow and state. Outbound files are
 * resolved from the meta path through RealPath, and inbound ones use the path that
 * TransferFileUri's DownloadDecrypted gives for the row key. Provide and ProvideFile share this
 * lookup and return null unless the file exists.
 */
using Android.Net;
using Ghost.Droid.Util;
using Ghost.Shared.Core;
using Java.IO;
using File = Java.IO.File;
using static Ghost.Shared.Core.Row;

namespace Ghost.Droid.Util {

   public class UriProvider {

      private readonly Row row;
      private readonly FileMeta meta;
      private readonly FlowEnum flow;
      private readonly StateEnum state;
      private readonly string rowKey;

      public UriProvider(Row row) {
         this.row = row;
      }

      public UriProvider(FileMeta meta, string rowKey, FlowEnum flow, StateEnum state) {
         this.meta = meta;
         this.flow = flow;
         this.state = state;
         this.rowKey = rowKey;
      }

      /// <summary>
      /// A row, when set, takes precedence over meta; with neither set the result is null.
      /// </summary>
      public Uri Provide() {
         Uri uri = null;
         if (row != null) {
            uri = GetUriByRow();
         } else if (meta != null) {
            uri = GetUriByMeta();
         }
         if (uri == null) {
            return null;
         }
         if (!new File(uri.Path).Exists()) {
            return null;
         }
         return uri;
      }

      public File ProvideFile() {
         Uri uri = null;
         if (row != null) {
            uri = GetUriByRow();
         } else if (meta != null) {
            uri = GetUriByMeta();
         }
         if (uri == null) {
            return null;
         }
         File file = new File(uri.Path);
         if (!file.Exists()) {
            return null;
         }
         return file;
      }

      private Uri GetUriByMeta() {
         if (!meta.IsValid()) {
            return null;
         }
         Uri uri = null;
         // Outbound files live at their original location, inbound ones only once the transfer has
         // reached at least Completed.
         if (flow == FlowEnum.OutBound) {
            uri = new RealPath(meta.Path).GetUri();
         } else if (flow == FlowEnum.InBound & state >= StateEnum.Completed) {
            uri = Android.Net.Uri.Parse("file://" + new TransferFileUri(rowKey).DownloadDecrypted());
         }
         return uri;
      }

      private Uri GetUriByRow() {
         // Mirrors GetUriByMeta but takes the meta, flow, state and key from the row.
         FileMeta fileMeta = FileMeta.ConvertFromJson(row.Contents);
         if (!fileMeta.IsValid()) {
            return null;
         }
         Uri uri = null;
         if (row.Flow == FlowEnum.OutBound) {
            uri = new RealPath(fileMeta.Path).GetUri();
         } else if (row.Flow == FlowEnum.InBound & row.State >= StateEnum.Completed) {
            uri = Android.Net.Uri.Parse("file://" + new TransferFileUri(row.RowKey).DownloadDecrypted());
         }
         return uri;
      }

   }
}
