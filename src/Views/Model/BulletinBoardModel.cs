/*
 * Runs a notice window that closes on a click of either close element or by itself after a
 * countdown.
 */
using System.Threading.Tasks;
using System.Windows.Media.Animation;

using AViewer.Extensions;

namespace AViewer.Views.Model
{
    internal class BulletinBoardModel
    {
        BulletinBoard bulletinBoard;

        public BulletinBoardModel(BulletinBoard bulletinBoard,int second)
        {
            this.bulletinBoard = bulletinBoard;
            this.bulletinBoard.pathClose.MouseUp +=(s,e)=> { this.bulletinBoard.Close(); };
            this.bulletinBoard.ellipseClose.MouseUp += (s, e) => { this.bulletinBoard.Close(); };
            WaiteClose(second);
        }

        /// <summary>
        /// Fire-and-forget: the constructor returns at the first await. The loop runs second + 1
        /// times, so second = 3 shows (3), (2), (1), (0) and closes after about four seconds; a
        /// negative value closes at once.
        /// </summary>
        private async void WaiteClose(int second)
        {
            for (int i = 0; i <= second; i++)
            {
                bulletinBoard.txtCountDown.Text = $"({ second - i })";
                await Task.Delay(1000);
            }
            bulletinBoard.Close();
        }
    }
}
