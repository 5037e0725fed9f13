using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using CALSAVO.RemoteAgent.Common.Messages;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// Captures the primary screen of the agent's session as a PNG; a failure (no desktop to
    /// capture) is thrown to the caller.
    /// </summary>
    public class ScreenShotManagerCommand : ICommand
    {
        public ResponseBase Execute(MessageBase msg)
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            using (var bitmap = new Bitmap(bounds.Width, bounds.Height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                bitmap.Save(stream, ImageFormat.Png);
                var sessionData = new SessionData
                {
                    SessionId = Process.GetCurrentProcess().SessionId,
                    ImageFormat = ImageFormat.Png.ToString(),
                    Image = stream.ToArray()
                };
                return new ScreenShotResponse { SessionsData = new List<SessionData> { sessionData } };
            }
        }

        public void Dispose()
        {
        }
    }
}
