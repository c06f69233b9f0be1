using System;
using System.Collections;
using System.Timers;
using System.Threading;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Management;
using tBreakWpfApplication.client.util;
using tBreakWpfApplication.client.ui;

namespace tBreakWpfApplication.client
{
	/// <summary>
	/// This class drives the session and break cycle, the night window and the daily allowance. It
	/// also sets the license prefix on the window title.
	/// </summary>
	public class MonitorLOCK : DEBUGClass
	{
		private bool TO_LOCK;
		
		private string APP_NAME;
		private string PROCESS_NAME;
		private int LOCK_TIME;
		private int UNLOCK_TIME;
		private int FORCE_UNLOCK_TIME;
		
		private string UNLOCK_TIME_FILE;
		private string LOCK_TIME_FILE;
		public static string ON_MODE;
		
		private int OFF_BEGIN;
		private int OFF_END;
		private int ON_TOTAL;
		
		private int NOTIFY_TIME = 3 * 60; // 3 minutes before LOCK/UNLOCK
		
		private int GRACE_TIME = 15; // could stop SLEEP/LIMIT DURING 15Seconds...
		
		private bool SLEPT = false; // switch between SLEEP or REST
		
		private PipeServer pipeServer;
		
		public CustomTimer swElapsed;
		
		public static bool DEBUG = false;
		public static int TICK_TIME = int.Parse(Properties.Settings.Default.TICK_TIME);
		
		public MonitorLOCK(System.Windows.Window mWin) {
			
			DEBUGClass.mWindow = mWin;
			
			// clear all previous license text...
			if(DEBUGClass.mWindow.Title.Contains("PRO VERSION: ")) {
				DEBUGClass.mWindow.Title = DEBUGClass.mWindow.Title.Replace("PRO VERSION: ", "");
			}
			if(DEBUGClass.mWindow.Title.Contains("AD VERSION: ")) {
				DEBUGClass.mWindow.Title = DEBUGClass.mWindow.Title.Replace("AD VERSION: ", "");
			}
			if(DEBUGClass.mWindow.Title.Contains("TRIAL VERSION: ")) {
				DEBUGClass.mWindow.Title = DEBUGClass.mWindow.Title.Replace("TRIAL VERSION: ", "");
			}
			if(DEBUGClass.mWindow.Title.Contains("EXPIRED VERSION: ")) {
				DEBUGClass.mWindow.Title = DEBUGClass.mWindow.Title.Replace("EXPIRED VERSION: ", "");
			}
			
			Hashtable licMap = LicUtil.LicenseFileAsTable();
			
			if(licMap.ContainsKey("validLicCode")) {
				if(!DEBUGClass.mWindow.Title.Contains("PRO VERSION: ")) {
					DEBUGClass.mWindow.Title = DEBUGClass.mWindow.Title.Insert(0, "PRO VERSION: ");
				}
			} else if(licMap.ContainsKey("validAdLicCode")) {
				if(!DEBUGClass.mWindow.Title.Contains("AD VERSION: ")) {
					DEBUGClass.mWindow.Title = DEBUGClass.mWindow.Title.Insert(0, "AD VERSION: ");
				}
			} else if(licMap.ContainsKey("validTrialLicCode")) {
				if(!DEBUGClass.mWindow.Title.Contains("TRIAL VERSION: ")) {
					DEBUGClass.mWindow.Title = DEBUGClass.mWindow.Title.Insert(0, "TRIAL VERSION: ");
				}
			} else if(licMap.ContainsKey("expiredLicCode")) {
				if(!DEBUGClass.mWindow.Title.Contains("EXPIRED VERSION: ")) {
					DEBUGClass.mWindow.Title = DEBUGClass.mWindow.Title.Insert(0, "EXPIRED VERSION: ");
				}
			}
			
		}
		
		private void init() {
			STOPPED = false;
			PROCESSING = false;
			TO_LOCK = false;
			swElapsed = null;
			
			string uName = UserUtil.getLogonUserName();
			
			APP_NAME = Properties.Settings.Default.APP_NAME;
			PROCESS_NAME = Properties.Settings.Default.PROCESS_NAME;
            TICK_TIME = int.Parse(Properties.Settings.Default.TICK_TIME);
			
			if(!DEBUG)
			{
				DEBUG = bool.Parse(Properties.Settings.Default.DEBUG);
			}
			
			if(DEBUG) {
				ON_MODE = Properties.Settings.Default.DEBUG_onMode;
				
				OFF_BEGIN = int.Parse(Properties.Settings.Default.DEBUG_offBegin);
				OFF_END = int.Parse(Properties.Settings.Default.DEBUG_offEnd);
				ON_TOTAL = int.Parse(Properties.Settings.Default.DEBUG_onTotal);
				
				LOCK_TIME = int.Parse(Properties.Settings.Default.DEBUG_break);
				UNLOCK_TIME = int.Parse(Properties.Settings.Default.DEBUG_session);
				FORCE_UNLOCK_TIME = int.Parse(Properties.Settings.Default.DEBUG_forceUnlockTime);
				
			} else {
				Plan plan = PlanService.GetActivePlan();
				
				ON_MODE = plan.OnMode;
				
				OFF_BEGIN = int.Parse(plan.OffBegin);
				OFF_END = int.Parse(plan.OffEnd);
				ON_TOTAL = int.Parse(plan.OnTotal);
				
				// Plan values are in minutes, while the counters work in seconds. Example: "0.5"
				// gives 30 and "45" gives 2700.
				LOCK_TIME = (int) (double.Parse(plan.SBreak) * 60); // saving LOCKED Time
				UNLOCK_TIME = (int) (double.Parse(plan.Session) * 60); // saving UNLOCKED Time
				FORCE_UNLOCK_TIME = 0;
			}
			
			string APP_DATA_DIR = Properties.Settings.Default.TIME_FILE_DIR;
			LOCK_TIME_FILE = AppDataUtil.getTimeFile(APP_DATA_DIR, ON_MODE, "LOCK_TIME_FILE");
			UNLOCK_TIME_FILE = AppDataUtil.getTimeFile(APP_DATA_DIR, ON_MODE, "UNLOCK_TIME_FILE");
		}
		
		public bool start()
		{
			init();
			
			bool exitFlag = UserUtil.duplicatedProcess(PROCESS_NAME);
			
			if(!exitFlag)
			{
				startMonitor();
				return true;
			}
			else
			{
				DEBUGClass.FileConsole_writeLine("SKIP DUPLICATED APP!!!");
				return false;
			}
		}
		
		private System.Threading.Thread monitorThread;
		private System.Threading.Thread sleepThread;
		
		public void startMonitor() {
			// IF YOU USE THREAD, YOU HAVE TO IMPLEMENT ALL TO DO JOB...
			// OTHERWISE COULD FORCE TO DEACTIVATE ALL EVERYTHING, EVEN THOUGH CANCEL DIALOG
			monitorThread = new System.Threading.Thread(() => {
			                                             	// Each call runs one full session or break phase and
			                                             	// returns only when that phase ends. Looping here
			                                             	// makes the two phases alternate.
			                                             	while(true) {
			                                             		if(STOPPED) return;
			                                             		SessionOrBreak_Elapsed(this, null); // should be foreground!!!
			                                             	}
			                                             });
			
			monitorThread.Start();
			
			// KEEP MONITORING to KEEP SESSION....
			FileConsole.WriteLine(string.Format("monitorThread.ManagedThreadId={0}", monitorThread.ManagedThreadId));
			
			sleepThread = new System.Threading.Thread(() => {
			                                          	while(true) {
			                                          		if(STOPPED) return;
			                                          		// This runs once after waking from a forced sleep.
			                                          		// It clears both time files so that no break or
			                                          		// session is resumed from before the sleep, then
			                                          		// waits for a manual unlock before restarting
			                                          		// monitoring.
			                                          		if(SLEPT) {
			                                          			DEBUGClass.NotifyWindow(false);
			                                          			SLEPT = false; // WOKE UP FROM SLEEP...
			                                          			
			                                          			clearTimeLOG();
			                                          			swElapsed = null; // reset to NO elapsed user time...
			                                          			PROCESSING = false;
			                                          			TO_LOCK = false;
			                                          			
			                                          			string msg = null;
			                                          			DateTime initTime = DateTime.Now;
			                                          			while(isLOCKED()) {
			                                          				TimeSpan span = DateTime.Now.Subtract(initTime);
			                                          				msg = string.Format("WAITED_TIME={0:F1} Seconds to manual unlock", span.TotalSeconds);
			                                          				DEBUGClass.FileConsole_writeLine(msg);
			                                          				
			                                          				// MONITOR EACH <TICK_TIME> Seconds...
			                                          				Thread.Sleep(TICK_TIME * 1000);
			                                          			}
			                                          			
			                                          			monitorThread = new System.Threading.Thread(() => {
			                                          			                                             	while(true) {
			                                          			                                             		if(STOPPED) return;
			                                          			                                             		SessionOrBreak_Elapsed(this, null); // should be foreground!!!
			                                          			                                             	}
			                                          			                                             });
			                                          			
			                                          			monitorThread.Start();
			                                          			
			                                          			DEBUGClass.FileConsole_writeLine("#################################");
			                                          			DEBUGClass.FileConsole_writeLine("monitorThread.Start() from SLEPT!!!");
			                                          			FileConsole.WriteLine(string.Format("monitorThread.ManagedThreadId={0}", monitorThread.ManagedThreadId));
			                                          		}
			                                          		
			                                          		forceSLEEP();
			                                          		
			                                          		// MONITOR EACH <TICK_TIME> Seconds...
			                                          		Thread.Sleep(TICK_TIME * 1000);
			                                          	}
			                                          });
			
			sleepThread.Start();
			// KEEP MONITORING to KEEP SLEEP...
			FileConsole.WriteLine(string.Format("sleepThread.ManagedThreadId={0}", sleepThread.ManagedThreadId));
			
		}
		
		private System.Timers.Timer tBREAKtimer;
		
		public bool startTimer()
		{
			bool exitFlag = UserUtil.duplicatedProcess(PROCESS_NAME);
			
			if(!exitFlag)
			{
				tBREAKtimer = new System.Timers.Timer();
				
				if(DEBUG) {
					// call every second, intervally...
					tBREAKtimer.Interval = 1000; /* MS=1SEC */
				} else {
					tBREAKtimer.Interval = TICK_TIME * 1000;
				}
				
				tBREAKtimer.Elapsed += new ElapsedEventHandler(SessionOrBreak_Elapsed);
				tBREAKtimer.Start();
				
				string userName = UserUtil.getLogonUserName();
				System.Windows.Window curWindow = System.Windows.Application.Current.MainWindow;
				curWindow.Title = curWindow.Title + ": " + userName;
				
				pipeServer = new PipeServer(userName);
				pipeServer.start();
				
				return true;
			}
			else
			{
				DEBUGClass.FileConsole_writeLine("SKIP DUPLICATED APP!!!");
				
				return false;
			}
		}
		
		public void restart() {
			stop();
			
			init();
			
			startMonitor();
		}
		
		private bool STOPPED = false;
		
		/// <summary>
		/// STOPPED is set first, so the loops exit on their own check. Each thread is aborted
		/// repeatedly until it has ended, then joined.
		/// </summary>
		public void stop() {
			STOPPED = true;
			if(tBREAKtimer != null)
			{
				tBREAKtimer.Dispose();
			}
			if(monitorThread != null) {
				while(monitorThread.IsAlive) {
					monitorThread.Abort();
					if(monitorThread.IsAlive) {
						Thread.Sleep(1000);
					}
				}
				
				monitorThread.Join();
				monitorThread = null;
			}
			if(sleepThread != null) {
				while(sleepThread.IsAlive) {
					sleepThread.Abort();
					if(sleepThread.IsAlive) {
						Thread.Sleep(1000);
					}
				}
				sleepThread.Join();
				sleepThread = null;
			}
			if(pipeServer != null)
			{
				// stop pipe server when disposing...
				pipeServer.stop();
				pipeServer = null;
			}
		}
		
		private bool PROCESSING = false;
		
		private void SessionOrBreak_Elapsed(object sender, ElapsedEventArgs e) {
			// This guards against overlapping passes. The timer in startTimer can fire again while an
			// earlier pass is still inside the long lock and unlock loops.
			if(PROCESSING)
			{
				return;
			}
			PROCESSING = true;
			try
			{
				string log = null;
				
				if(swElapsed == null) {
					// start new time counting...
					swElapsed = new CustomTimer();
					swElapsed.start(); // initialized
				}
				
				// The order of these two checks matters. If both time files exist, the UNLOCK file
				// is checked second, so it wins and the session phase is resumed.
				if(File.Exists(LOCK_TIME_FILE))
				{
					TO_LOCK = true; // could do OFF LIMIT again...
				}
				if(File.Exists(UNLOCK_TIME_FILE))
				{
					TO_LOCK = false; // could do ON LIMIT again...
				}
				
				if(TO_LOCK)
				{
					swElapsed.resetLockedTime(DateTime.Now);
					
					bool EXPIRED = false; // previous LOCK time already passed...
					
					// even though stopped, continue to keep remain LOCK time...
					if(File.Exists(LOCK_TIME_FILE)) {
						string lastTimeText = FileUtil.readFile(LOCK_TIME_FILE, false);
						if(lastTimeText == null || lastTimeText.Equals(string.Empty))
						{
							//SHOULD NOT CHECK ANYTHING!!!
						}
						else
						{
							try {
								DateTime lastTime = retrieveTimeLOG(LOG_TYPE.LOCK);
								
								TimeSpan span = DateTime.Now.Subtract(lastTime);
								log = string.Format("WAITED_LOCK_TIME={0:F1} Seconds", span.TotalSeconds);
								DEBUGClass.FileConsole_writeLine(log);
								
								// A negative span means the stored time lies in the future, for
								// example after the clock was changed. In that case the stored
								// time is ignored and the break counts from now.
								bool isPast = (span.TotalSeconds >= 0); // IS EXPIRED TIME AFTER CURRENT TIME ???
								
								if(isPast)
								{
									// The break is resumed only if less than LOCK_TIME has passed
									// since it was recorded. Example: LOCK_TIME 300 with 120 s
									// passed leaves 180 s of break. Otherwise the break counts as
									// already served and its file is dropped.
									bool isWithinLockTime = (span.TotalSeconds < LOCK_TIME); // IS EXPIRED TIME BEFORE LOCK TIME ???
									if(isWithinLockTime)
									{
										// borrow LOCK time if less then LOCK_TIME...
										swElapsed.resetLockedTime(lastTime);
									}
									else
									{
										EXPIRED = true;
										
										// SHOULD CLEAR FOR NEW START...!
										File.Delete(LOCK_TIME_FILE);
									}
								}
							} catch (Exception) {
							}
						}
					}
					
					if(!EXPIRED) {
						log = "TO LOCK for "+LOCK_TIME+" Seconds";
						DEBUGClass.FileConsole_writeLine(log);
						
						remainLOCKTIME = LOCK_TIME - swElapsed.TotalLockedSeconds();
						
						// recording LOCKED TIME...
						// if only locked by user or by sleep or by bios, all things are recorded correctly...
						// unexpected problem is computer shutdown...
						// so, only one time recording, delete when unlock, and dismiss when initiating...
						// a resumed break keeps its first start...
						storeTimeLOG(LOG_TYPE.LOCK, swElapsed.LOCK_BEGIN_TIME);
						
						while(remainLOCKTIME > 0)
						{
							if(STOPPED)
							{
								break;
							}
							
							// this SHOULD be synchronized...
							lock(typeof(MonitorLOCK))
							{
								lockCOMPUTER(remainLOCKTIME, swElapsed.TotalLockedSeconds());
							}
							
							// REPEAT LOCK EACH <TICK_TIME> Seconds...
							Thread.Sleep(TICK_TIME * 1000);
							
							remainLOCKTIME = LOCK_TIME - swElapsed.TotalLockedSeconds();
						}
						
						// deleting LOCKED TIME for stopping re-LOCKING...
						File.Delete(LOCK_TIME_FILE);
					}
					
					// once unlocked by user, shows duration of locking time...
					log = string.Format("TOTAL_LOCK_TIME={0:F1} Seconds", swElapsed.TotalLockedSeconds());
					DEBUGClass.FileConsole_writeLine(log);
					
					TO_LOCK = false; /* TO_LOCK=FALSE for UNLOCK */
					
					// user NEVER unlock until SERVER send remote unlock command...
					DateTime initTime = DateTime.Now;
					while(isLOCKED())
					{
						TimeSpan span = DateTime.Now.Subtract(initTime);
						log = string.Format("LOOPED_TIME={0:F1} Seconds to manual unlock", span.TotalSeconds);
						DEBUGClass.FileConsole_writeLine(log);
						
						if(DEBUG && span.TotalSeconds > FORCE_UNLOCK_TIME)
						{
							log = string.Format("FORCE TO UNLOCK AFTER {0:F1} Seconds", FORCE_UNLOCK_TIME);
							DEBUGClass.FileConsole_writeLine(log);
							
							lock(typeof(MonitorLOCK))
							{
								unlockCOMPUTER(UNLOCK_TIME, swElapsed.TotalLockedSeconds());
								
								break;
							}
						}
						
						// MONITOR EACH <TICK_TIME> Seconds...
						Thread.Sleep(TICK_TIME * 1000);
					}
					
				}
				else
				{
					swElapsed.resetUnlockedTime(DateTime.Now); // after unlock, reset unlock secs...
					
					bool BORROWED = false; // never borrow re-UNLOCK time...
					
					// in order to repeat unlocking duration, file overwritten
					if(File.Exists(UNLOCK_TIME_FILE)) {
						string lastTimeText = FileUtil.readFile(UNLOCK_TIME_FILE, false);
						if(lastTimeText == null || lastTimeText.Equals(string.Empty))
						{
							//SHOULD NOT CHECK ANYTHING!!!
						}
						else
						{
							try {
								DateTime lastTime = retrieveTimeLOG(LOG_TYPE.UNLOCK);
								DateTime currTime = DateTime.Now;
								
								TimeSpan span = currTime.Subtract(lastTime);
								log = string.Format("WAITED_UNLOCK_TIME={0:F1} Seconds", span.TotalSeconds);
								DEBUGClass.FileConsole_writeLine(log);
								
								bool isPast = (span.TotalSeconds >= 0); // IS EXPIRED TIME AFTER CURRENT TIME ???
								if(isPast)
								{
									// A stored session is resumed only when it is still inside
									// UNLOCK_TIME and the file was touched less than LOCK_TIME
									// ago. In other words, the app was restarted soon enough that
									// no break could have passed in between.
									bool isWithinUnlockTime = (span.TotalSeconds < UNLOCK_TIME); // IS EXPIRED TIME BEFORE UNLOCK TIME ???
									if(isWithinUnlockTime)
									{
										DateTime fileTime = File.GetLastAccessTime(UNLOCK_TIME_FILE);
										DateTime sysTime = DateTime.Now;
										TimeSpan accessSpan = sysTime.Subtract(fileTime);
										bool isAccessedWithinLockTime = (accessSpan.TotalSeconds < LOCK_TIME); // IS LAST ACCESS BEFORE LOCK TIME ???
										if(isAccessedWithinLockTime)
										{
											swElapsed.resetUnlockedTime(lastTime);
											
											BORROWED = true; // borrow UNLOCK time if less then UNLOCK_TIME only when re-start in short time...
										}
									}
								}
							} catch (Exception) {
							}
						}
					}
					
					// shows the remain unlocking time...
					remainUNLOCKTIME = UNLOCK_TIME - swElapsed.TotalUnlockedSeconds();
					log = string.Format("TO UNLOCK for {0:F1}/{1:F1} Seconds", remainUNLOCKTIME, UNLOCK_TIME);
					DEBUGClass.FileConsole_writeLine(log);
					
					// When a session is resumed, its original start time is kept. Otherwise the
					// session begins now.
					if(!BORROWED) {
						storeTimeLOG(LOG_TYPE.UNLOCK, DateTime.Now);
					}
					
					// unlocked already, count unlock time...
					while(remainUNLOCKTIME > 0)
					{
						if(STOPPED)
						{
							break;
						}
						
						// The last-access time is refreshed on every pass. This is the time the
						// resume check above compares against LOCK_TIME.
						File.SetLastAccessTime(UNLOCK_TIME_FILE
						                       , DateTime.Now
						                      );
						
						DateTime initTime = DateTime.Now;
						
						while(isLOCKED())
						{
							DateTime currTime = DateTime.Now;
							TimeSpan span = currTime.Subtract(initTime);
							log = string.Format("LOOPED_TIME={0:F1} Seconds", span.TotalSeconds);
							DEBUGClass.FileConsole_writeLine(log);
							
							// MONITOR EACH <TICK_TIME> Seconds...
							Thread.Sleep(TICK_TIME * 1000);
							
							// A manual lock that lasts at least LOCK_TIME counts as a full break,
							// so the session restarts from now.
							if(span.TotalSeconds >= LOCK_TIME)
							{
								swElapsed.resetUnlockedTime(DateTime.Now); // after unlock, reset unlock secs...
								// re-STORING TIME...
								storeTimeLOG(LOG_TYPE.UNLOCK, DateTime.Now);
							}
						}
						
						double idleSeconds = UserUtil.getIdleTime();
						
						// when inactive more than LOCK_TIME
						// after idle time, computer starts from locking...
						if(idleSeconds >= LOCK_TIME)
						{
							string idleSecText = idleSeconds + " seconds";
							FileConsole.WriteLine("IdleTime_Text="+idleSecText);
							
							// RE-RECORD when idle...
							swElapsed.resetUnlockedTime(DateTime.Now); // after unlock, reset unlock secs...
							storeTimeLOG(LOG_TYPE.UNLOCK, DateTime.Now);
						}
						
						// monite locking time limit...
						remainUNLOCKTIME = UNLOCK_TIME - swElapsed.TotalUnlockedSeconds();
						
						lock(typeof(MonitorLOCK))
						{
							unlockCOMPUTER(remainUNLOCKTIME, swElapsed.TotalLockedSeconds());
						}
						
						// MONITOR EACH <TICK_TIME> Seconds...
						Thread.Sleep(TICK_TIME * 1000);
					}
					
					// once locked by user, shows duration of unlocking time...
					File.Delete(UNLOCK_TIME_FILE); // deleting unlock, also needed...
					
					log = string.Format("TOTAL_UNLOCK_TIME={0:F1} Seconds", swElapsed.TotalUnlockedSeconds());
					DEBUGClass.FileConsole_writeLine(log);
					
					TO_LOCK = true; /* TO_LOCK=TRUE for LOCK */
				}
			} catch (Exception ex) {
				FileConsole.WriteLine(ex.Message);
			}
			PROCESSING = false;
		}
		
		private bool isLOCKED() {
			if(DEBUG)
			{
				string title = DEBUGClass.getWindowTitle();
				
				return title != null && title.StartsWith("LOCKED");
			}
			else
			{
				return UserUtil.isLOCKED();
			}
		}
		
		public bool lockCOMPUTER(double remainTime, double elapsedTime)
		{
			string msg = string.Format("Remain LOCK {0:F1}/{1:F1} minutes"
			                           , remainTime/60
			                           , LOCK_TIME/60.0
			                          );
			
			// just locked or about to release...
			if((LOCK_TIME - remainTime) < NOTIFY_TIME || remainTime < NOTIFY_TIME)
			{
				double remainMinutes = remainTime/60;
				
				if(remainTime < NOTIFY_TIME)
				{
					if(remainMinutes > 1)
					{
						double roundedMinutes = UserUtil.scaleNumber(remainMinutes, 0.5);
						msg = string.Format("Release in {0:F1} minutes", roundedMinutes);
					}
					else
					{
						// In the last 10 seconds of a break, the window is notified before the
						// release.
						if(remainTime < 10)
						{
							DEBUGClass.NotifyWindow(false);
						}
						
						msg = "Release in a minute";
					}
				}
				else
				{
					if(remainMinutes > 1)
					{
						double roundedMinutes = UserUtil.scaleNumber(remainMinutes, 0.5);
						msg = string.Format("Lock {0:F1} minutes", roundedMinutes);
					}
					else
					{
						msg = "Lock a minute";
					}
				}
				
				DEBUGClass.appCurrent.showBalloonTip(ToolTipIcon.Info
				                                     , msg
				                                     , " "
				                                     , 5
				                                    );
			}
			
			DEBUGClass.showLockMessageBox(true, msg);
			
			// REMAIN TIME...
			if(DEBUG)
			{
				string newTitle = null;
				
				string title = DEBUGClass.getWindowTitle();
				
				if(title != null && title.StartsWith("LOCKED"))
				{
					newTitle = title;
				}
				else if(title != null && title.StartsWith("UNLOCKED"))
				{
					// Dropping the first two characters turns "UNLOCKED..." into "LOCKED...".
					// isLOCKED relies on that prefix in debug mode.
					newTitle = title.Substring(2);
				}
				else
				{
					newTitle = "LOCKED: ["+Process.GetCurrentProcess().Id+"] "+title;
				}
				
				DEBUGClass.setWindowTitle(newTitle);
				
				return true;
			}
			else
			{
				return UserUtil.lockCOMPUTER();
			}
		}
		
		public bool unlockCOMPUTER(double remainTime, double elapsedTime)
		{
			string msg = string.Format("Remain UNLOCK {0:F1}/{1:F1} minutes"
			                           , remainTime/60
			                           , UNLOCK_TIME/60.0
			                          );
			
			// remain UNLOCKED Time is less than 3 minutes...
			if(remainTime < NOTIFY_TIME)
			{
				UserUtil.beep();
				
				DEBUGClass.SetHitTestVisible(false);
				
				double remainMinutes = remainTime/60;
				
				if(remainMinutes > 1)
				{
					double roundedMinutes = UserUtil.scaleNumber(remainMinutes, 0.5);
					msg = string.Format("Break in {0:F1} minutes", roundedMinutes);
				}
				else
				{
					// In the last 10 seconds of a session, the window is notified before the
					// break.
					if(remainTime < 10)
					{
						DEBUGClass.NotifyWindow(true);
					}
					
					msg = "Break in a minute";
				}
				
				DEBUGClass.appCurrent.showBalloonTip(ToolTipIcon.Info
				                                     , msg
				                                     , " "
				                                     , 5
				                                    );
			}
			
			DEBUGClass.showLockMessageBox(false, msg);
			
			// REMAIN TIME...
			if(DEBUG)
			{
				string newTitle = null;
				
				string title = DEBUGClass.getWindowTitle();
				
				if(title != null && title.StartsWith("LOCKED"))
				{
					// Prefixing "UN" is the reverse of the substring in lockCOMPUTER. It keeps the
					// debug lock state readable from the title.
					newTitle = "UN"+title;
				}
				else if(title != null && title.StartsWith("UNLOCKED"))
				{
					newTitle = title;
				}
				else
				{
					newTitle = "UNLOCKED: ["+Process.GetCurrentProcess().Id+"] "+title;
				}
				
				DEBUGClass.setWindowTitle(newTitle);
			}
			
			return UserUtil.unlockCOMPUTER();
		}
		
		public double remainLOCKTIME = 0;
		public double remainUNLOCKTIME = 0;
		
		private bool switchedDesktop = false;
		
		private bool synchronized = false;
		
		private void ForceSleep_Elapsed(object sender, ElapsedEventArgs e) {
			Console.WriteLine("ForceSleep_Elapsed="+Thread.CurrentThread.ManagedThreadId+" "+DateTime.Now);
			
			// TO PREVENT SLEEP/SHUTDOWN IMMEDIATELY...
			if(synchronized) return;
			
			lock(this)
			{
				synchronized = true;
				
				try
				{
					Console.WriteLine("\t\t"+Thread.CurrentThread.ManagedThreadId+" "+DateTime.Now);
					
					forceSLEEP();
				}
				catch (Exception ex) {
					FileConsole.WriteLine("ERROR: "+ex.Message);
				}
				
				synchronized = false;
			}
		}
		
		private bool forceSLEEP() {
			
			// Equal bounds mean no night window, so only the daily allowance is checked.
			if(OFF_BEGIN == OFF_END)
			{
				return forceLIMIT();
			}
			
			DateTime currTime = DateTime.Now;
			double currHour = currTime.Hour;
			double currMinute = currTime.Minute;
			
			// ON TIME...
			double currTimeOn = (currHour*60)+currMinute;
			
			bool notifyFound = false;
			bool onTheVerge = false; // FOR NOTIFY (BEFORE STOP)...
			
			// time offset for notifying go to bed...
			double nextTime = currTimeOn + ((double)NOTIFY_TIME/60);
			
			// OFF BEGIN...
			double endOnMinutes = OFF_BEGIN - currTimeOn;
			// OFF_BEGIN and OFF_END are minutes after midnight. When OFF_BEGIN <= OFF_END the
			// night window lies within one day, so a time is inside it when it falls between the
			// two bounds. Example: 1320 to 1380 is 22:00 to 23:00.
			if(OFF_BEGIN <= OFF_END)
			{
				if((nextTime >= OFF_BEGIN) && (currTimeOn <= OFF_END))
				{
					onTheVerge = true;
					
					if((currTimeOn >= OFF_BEGIN) && (currTimeOn <= OFF_END))
					{
						notifyFound = true;
					}
				}
			}
			else // SLEEP TIME SPANS MIDNIGHT...
			{
				if(currTimeOn <= OFF_END)
				{
					onTheVerge = true;
				}
				else if((nextTime >= OFF_BEGIN) && (currTimeOn <= 24*60))
				{
					onTheVerge = true;
				}
				
				if(onTheVerge)
				{
					if(currTimeOn <= OFF_END)
					{
						notifyFound = true;
					}
					else if((currTimeOn >= OFF_BEGIN) && (currTimeOn <= 24*60))
					{
						notifyFound = true;
					}
				}
			}
			
			bool slept = forceSleepWork("Good night"
			                            , notifyFound
			                            , onTheVerge
			                            , endOnMinutes
			                           );
			// After a forced night sleep, the user's accumulated usage is reset so the next day
			// starts from zero.
			if(slept)
			{
				// INITIALIZE ALL LIMIT VALUE...
				string userName = UserUtil.getLogonUserName();
				
				XmlDB db = XmlDB.newInstance("USER");
				db.resetUserLimit(userName);
				
				return true;
			}
			
			// IF LOCKED, RETURN...
			if(isLOCKED())
			{
				return false;
			}
			
			return forceLIMIT();
		}
		
		private int LIMIT_TICK_TIME = 0;
		
		private bool forceLIMIT() {
			
			// ON_TOTAL of zero turns the daily allowance off entirely.
			if(ON_TOTAL == 0)
			{
				return false;
			}
			
			// LIMIT_TICK_TIME adds up the seconds between sleep-thread passes. The second argument
			// to getUserLimit switches to 1 only on passes where the running total is a whole
			// multiple of 60. Example: with TICK_TIME 5, this happens on every 12th pass.
			LIMIT_TICK_TIME += TICK_TIME;
			
			// CUMULATIVE TIME...
			string userName = UserUtil.getLogonUserName();
			
			XmlDB db = XmlDB.newInstance("USER");
			
			double userLimits = 0;
			if((LIMIT_TICK_TIME % 60) != 0)
			{
				userLimits = db.getUserLimit(userName, 0);
			}
			else
			{
				userLimits = db.getUserLimit(userName, 1);
			}
			
			// This uses the same 3-minute look-ahead as the night window, measured in allowance
			// minutes. Example: ON_TOTAL 120 and 118 used gives 121 >= 120, so the warning is
			// shown.
			double nextLimits = userLimits + ((double)NOTIFY_TIME/60);
			
			bool found = false;
			bool notifyFound = false;
			
			// time offset for notifying limit over...
			double remainMinute = ON_TOTAL - userLimits;
			if(nextLimits >= ON_TOTAL)
			{
				notifyFound = true;
				if(userLimits >= ON_TOTAL)
				{
					found = true;
				}
			}
			
			if(found)
			{
				// Once the allowance is reached, the stored usage is lowered by 10 before
				// sleeping.
				db.setUserLimit(userName, userLimits-10);
			}
			
			return forceSleepWork("Limit over"
			                      , found
			                      , notifyFound
			                      , remainMinute
			                     );
		}
		
		private bool forceSleepWork(string message
		                            , bool found
		                            , bool notify_found
		                            , double remainMinute
		                           )
		{
			string msg = null;
			
			if(notify_found)
			{
				UserUtil.beep();
				
				if(remainMinute > 1)
				{
					double roundedMinutes = UserUtil.scaleNumber(remainMinute, 0.5);
					msg = string.Format("{0} in {1:F1} minutes", message, roundedMinutes);
				}
				else
				{
					msg = string.Format("{0} in a minute", message);
					DEBUGClass.NotifyWindow(true);
				}
				
				DEBUGClass.appCurrent.showBalloonTip(ToolTipIcon.Info
				                                     , msg
				                                     , " "
				                                     , 5
				                                    );
				
				DEBUGClass.showLockMessageBox(true, msg);
			}
			
			if(found)
			{
				// The monitor thread is stopped so no lock or unlock pass runs during sleep. SLEPT
				// tells the sleep thread to reset timing and start a new monitor thread on wake.
				if(!SLEPT)
				{
					while(monitorThread.IsAlive) {
						monitorThread.Abort();
					}
					monitorThread.Join();
					monitorThread = null;
					
					SLEPT = true; // START SLEEPING...
				}
				
				DateTime initTime = DateTime.Now;
				
				msg = string.Format("{0}!", message);
				DEBUGClass.appCurrent.showBalloonTip(ToolTipIcon.Info
				                                     , msg
				                                     , " "
				                                     , GRACE_TIME
				                                    );
				DEBUGClass.showLockMessageBox(true, msg);
				
				TimeSpan span;
				
				// The loop waits at least GRACE_TIME seconds, rounded up to whole ticks, before
				// sleeping. Example: with TICK_TIME 10 and GRACE_TIME 15, the wait is 20 s.
				do
				{
					Thread.Sleep(TICK_TIME * 1000);
					
					DateTime currTime = DateTime.Now;
					span = currTime.Subtract(initTime);
				} while (span.TotalSeconds <= GRACE_TIME);
				
				// forced sleep should lock also...
				if(DEBUG) {
					
					if(swElapsed == null) {
						// start new time counting...
						swElapsed = new CustomTimer();
						swElapsed.start(); // initialized
					} else {
						swElapsed.restart();
					}
					
					double remainLockTime = LOCK_TIME - swElapsed.TotalLockedSeconds();
					
					lock(typeof(MonitorLOCK))
					{
						lockCOMPUTER(remainLockTime, swElapsed.TotalLockedSeconds());
					}
					
					return true;
				}
				else
				{
					return UserUtil.forceSLEEP();
				}
				
			}
			
			return false;
		}
		
		// Store and clear log for PAUSED process...
		private DateTime retrieveTimeLOG(LOG_TYPE type) {
			string log = null;
			
			switch(type)
			{
				case LOG_TYPE.UNLOCK:
					log = FileUtil.readFile(UNLOCK_TIME_FILE, false);
					log = CryptUtil.DecryptData(log);
					
					return DateTime.Parse(log);
					
				case LOG_TYPE.LOCK:
				default:
					log = FileUtil.readFile(LOCK_TIME_FILE, false);
					log = CryptUtil.DecryptData(log);
					
					return DateTime.Parse(log);
			}
		}
		
		private void storeTimeLOG(LOG_TYPE type, DateTime time) {
			// The time is written with the default ToString, and retrieveTimeLOG reads it back
			// with DateTime.Parse under the same culture.
			string log = CryptUtil.EncryptData(time.ToString());
			
			switch(type)
			{
				case LOG_TYPE.UNLOCK:
					FileUtil.writeFile(UNLOCK_TIME_FILE
					                   , log
					                   , false
					                  );
					return;
					
				case LOG_TYPE.LOCK:
				default:
					FileUtil.writeFile(LOCK_TIME_FILE
					                   , log
					                   , false
					                  );
					return;
			}
		}
		
		private void unstoreTimeLOG(LOG_TYPE type) {
			switch(type)
			{
				case LOG_TYPE.UNLOCK:
					if(File.Exists(UNLOCK_TIME_FILE)) {
						File.Delete(UNLOCK_TIME_FILE);
					}
					return;
					
				case LOG_TYPE.LOCK:
				default:
					if(File.Exists(LOCK_TIME_FILE)) {
						File.Delete(LOCK_TIME_FILE);
					}
					return;
			}
		}
		
		private void clearTimeLOG() {
			unstoreTimeLOG(LOG_TYPE.LOCK);
			unstoreTimeLOG(LOG_TYPE.UNLOCK);
		}
		
		/// <summary>
		/// This measures break and session length from two start marks. Resetting a mark to a past
		/// time resumes a phase that was already partly served.
		/// </summary>
		public class CustomTimer
		{
			public DateTime LOCK_BEGIN_TIME = DateTime.Now;
			public DateTime UNLOCK_BEGIN_TIME = DateTime.Now;
			
			public void start() {
				LOCK_BEGIN_TIME = DateTime.Now;
				UNLOCK_BEGIN_TIME = LOCK_BEGIN_TIME;
			}
			
			public void restart() {
				start();
			}
			
			public void resetLockedTime(DateTime time) {
				LOCK_BEGIN_TIME = time;
			}
			
			public void resetUnlockedTime(DateTime time) {
				UNLOCK_BEGIN_TIME = time;
			}
			
			public double TotalLockedSeconds() {
				TimeSpan span = DateTime.Now.Subtract(LOCK_BEGIN_TIME);
				return span.TotalSeconds;
			}
			
			public double TotalUnlockedSeconds() {
				TimeSpan span = DateTime.Now.Subtract(UNLOCK_BEGIN_TIME);
				return span.TotalSeconds;
			}
		}
		
		private enum LOG_TYPE
		{
			UNLOCK = 0,
			LOCK = 1
		}
	}
}
