/*
 * Drives simulated time with a Windows Forms timer. Start builds the satellite countdowns and
 * enables the timer; each 50 ms tick then moves the satellites for CurrentTime and advances it by
 * one simulated step. The step is the timer interval times the speed factor times the direction
 * sign, so a change to Speed or Direction takes effect on the next tick.
 */
using System;
using System.Windows.Forms;
using BackgroundControl.SatTrack;
using BackgroundControl.SatTrack.Entities;
using BackgroundControl.LayerMangement;
using BackgroundControl.DataCache;
namespace BackgroundControl.TimeManagement
{
    public class TimeManager
    {
        private Timer timer;

        private DateTime currentTime;

        private SatelliteManager satelliteManager;

        private LayerManager layerManager;

        private DataCache.DataCache dataCache;

        private TimeFlowSpeed speed;
        public DateTime CurrentTime {
            get {
                return currentTime;
            }
            set
            {
                currentTime = value;
            }
        }

        private TimeFlowDirection direction;

        public TimeManager(Timer timer, SatelliteManager satManager,
            LayerManager layerManager, DataCache.DataCache dataCache)
        {
            this.timer = timer;
            satelliteManager = satManager;
            this.layerManager = layerManager;
            this.dataCache = dataCache;
            timer.Tick += new EventHandler(timer_Tick);
            // At 50 ms per tick, OneMinutes speed running Forward gives 50 * 60 = 3000 ms of
            // simulated time per tick, and Backward gives -3000.
            timer.Interval = 50;
        }

        /// <summary>
        /// 获取该时间管理类的计时器的刷新时间间隔
        /// </summary>
        public int RefreshInterval {
            get {
                return timer.Interval;
            }
        }

        public TimeFlowSpeed Speed {
            get { return speed; }
            set { speed = value; }
        }

        public TimeFlowDirection Direction {
            get { return direction; }
            set  {  direction = value; }
        }


        public void Start(DateTime startTime, TimeFlowSpeed speed = TimeFlowSpeed.Normal, TimeFlowDirection direction = TimeFlowDirection.Forward)
        {
            // Countdowns are rebuilt from the satellite collection as it stands now, so a
            // satellite added after Start has none until Start is called again.
            if (satelliteManager != null)
                satelliteManager.InitializeInterval(dataCache.SatelliteCollection);
            this.speed = speed;
            this.direction = direction;
            currentTime = startTime;            
            timer.Enabled = true;
        }

        public void Stop()
        {
            timer.Enabled = false;
        }

        #region 定时器事件
        private void timer_Tick(object sender, EventArgs e)
        {
            // Positions are computed for CurrentTime before it advances, so the first tick shows
            // startTime itself.
            if (satelliteManager != null)
                satelliteManager.UpdatePosition(dataCache.SatelliteCollection, CurrentTime,
                    timer.Interval * (int)speed * (int)direction);
            currentTime += TimeSpan.FromMilliseconds(timer.Interval * (int)speed * (int)direction);
        }
        #endregion
    }
}
