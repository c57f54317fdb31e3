using System;

namespace HelpBurnerApplication.Publishing.Azure {
	public class Azure {
		public void UploadImage( System.IO.Stream data, string bucket, string fileName ) {
			var url = new UriBuilder( "http://uploads.example/ImageUploadHandler.ashx" );
			url.Query = string.Format( "bucket={0}&filename={1}", Uri.EscapeDataString( bucket ), Uri.EscapeDataString( fileName ) );
			System.Net.WebClient client = new System.Net.WebClient();
			// The data stream is copied once the request stream opens and is closed when the open
			// completes, opened or not, so the caller must not close data itself.
			client.OpenWriteCompleted += ( sender, ee ) => {
				if( ee.Error == null ) {
					PushData( data, ee.Result );
					ee.Result.Close();
				}
				data.Close();
			};
			client.OpenWriteAsync( url.Uri );
		}
		private void PushData( System.IO.Stream input, System.IO.Stream output ) {
			int bytesRead;
			// Copies in 4096-byte chunks until Read returns 0 at the end of the input.
			byte[] buffer = new byte[ 4096 ];
			while( ( bytesRead = input.Read( buffer, 0, buffer.Length ) ) != 0 ) {
				output.Write( buffer, 0, bytesRead );
			}
		}
	}
}
