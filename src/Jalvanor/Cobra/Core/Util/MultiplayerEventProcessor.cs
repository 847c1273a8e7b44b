/*
 * Drives the multiplayer service on a 20 ms timer. Each tick is queued onto the main thread
 * through Loom, where it calls FixedUpdate and counts down an optional delayed disconnect. Start
 * adds the Elapsed handler and Stop removes it. An exception during a tick is logged through
 * Services and stops the timer.
 */
using UnityEngine;
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Connectivity;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Util{
    /**
     * An event processor for the multiplayer service of the cobra library.
     */
	public class MultiplayerEventProcessor {
		
		private Services services;
		private System.Timers.Timer timer;
		private ConnectorManager connectorManager;
		/// <summary>
		/// Milliseconds left before disconnecting, or -1 when no disconnect is pending.
		/// </summary>
		private int disconnectAfter = -1;
		
		public MultiplayerEventProcessor(Services services, ConnectorManager connectorManager) {
			this.services = services;
			this.connectorManager = connectorManager;
			timer = new System.Timers.Timer(20);
			System.GC.KeepAlive(timer);
		}
		
		
		private void HandleElapsed(object sender, System.Timers.ElapsedEventArgs e) {
			try {
				Loom.QueueOnMainThread(() => {
					try {
					services.Multiplayer.FixedUpdate();
					if(disconnectAfter != -1) {
						// Each tick subtracts the timer interval; DisconnectAfter(50) gives 30,
						// 10, then -10, so the disconnect fires on the third tick.
						disconnectAfter -= 20;
						if(disconnectAfter < 0) {
							disconnectAfter = -1;
							connectorManager.Disconnect();
							this.Stop();
						}
					}
					}
					// cover bad smartfox issues raised during the queued tick
					catch(System.Exception tickEx) {
						services.Log(tickEx);
						this.Stop();
					}
				});
			}
			// cover bad smartfox issues
			catch(System.Exception ex) {
				services.Log(ex);
				this.Stop();
			}
		}
		
		public void Start() {
			this.timer.Elapsed += HandleElapsed;
			this.timer.Start();
		}
		
		public void Stop() {
			this.timer.Stop();
			this.timer.Elapsed -= HandleElapsed;
		}
		
		public void DisconnectAfter(int milliseconds) {
			this.disconnectAfter = milliseconds;
		}
	}
}
