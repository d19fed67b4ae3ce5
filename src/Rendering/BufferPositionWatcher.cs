using Microsoft.DirectX.DirectSound;
using System;
using System.Diagnostics;
using System.Threading;

namespace Rendering
{
	/// <summary>
	/// Runs a thread that calls FillCallback each time the play cursor reaches half of the buffer
	/// or its end, so the other half can be refilled.
	/// </summary>
	internal class BufferPositionWatcher
	{
		public BufferCallback FillCallback
		{
			set { mFillCallback = value; }
			get { return mFillCallback; }
		}

		public bool IsRunning
		{
			get { return mIsRunning; }
		}

		public bool StopRequested
		{
			get { return mStopRequested; }
		}

		public BufferPositionWatcher(Microsoft.DirectX.DirectSound.Buffer primaryBuffer, int bufferSize)
		{
            mPrimaryBuffer = primaryBuffer;

            AutoResetEvent[] autoResetEvents = new AutoResetEvent[2] 
                {new AutoResetEvent(true), new AutoResetEvent(true)};

            mAutoResetEvents = autoResetEvents;

            BufferPositionNotify[] bufferPositionNotifyArray = new BufferPositionNotify[mAutoResetEvents.Length];

            // Sets up the position notifications at half the buffer and at its end
            bufferPositionNotifyArray[0].Offset = bufferSize / 2 - 1;
            bufferPositionNotifyArray[0].EventNotifyHandle = mAutoResetEvents[0].SafeWaitHandle.DangerousGetHandle();
            bufferPositionNotifyArray[1].Offset = bufferSize - 1;
            bufferPositionNotifyArray[1].EventNotifyHandle = mAutoResetEvents[1].SafeWaitHandle.DangerousGetHandle();

            mNotify = new Notify(primaryBuffer);
            mNotify.SetNotificationPositions(bufferPositionNotifyArray);
		}

		public void Start()
		{
			// Any previous listener thread is joined first, so only one thread ever fills the
			// buffer.
			Stop();

			mIsRunning = true;
			mStopRequested = false;

			mReceiverThread = new Thread(new ThreadStart(CallbackListener));
			mReceiverThread.Start();
		}

		public void Stop()
		{
			mStopRequested = true;
			if (mReceiverThread != null)
			{
				mReceiverThread.Join();
				mReceiverThread = null;
			}
			mIsRunning = false;
		}

		// Forced stop
		public void Release()
		{
			// Forced stop, whatever the thread is doing
			// The stop flag ends a listener that is waiting rather than running.
			mStopRequested = true;
            if (mReceiverThread != null)
            {
                if (mReceiverThread.ThreadState == System.Threading.ThreadState.Running)
                {
                    // Abort ends the thread without letting it finish its current callback.
                    mReceiverThread.Abort();
                }
                mReceiverThread.Join();
            }

			Array.ForEach<AutoResetEvent>(mAutoResetEvents, delegate(AutoResetEvent autoEvent)
			{
				autoEvent.Close();
			});
		}

		private void CallbackListener()
		{
			// Resets the events.
			mAutoResetEvents[0].Reset();
			mAutoResetEvents[1].Reset();

			bool[] loop = new bool[2] { true, true };
			while (true)
			{
				// Waits until any of mAutoResetEvents is signalled, or the timeout in the second
				// argument passes.
                int id = WaitHandle.WaitAny(mAutoResetEvents, 50, true);

                // Checks whether a stop was requested.
                if (mStopRequested)
                {
                    break;
                }

                if (id == WaitHandle.WaitTimeout)
                    continue;

				switch (id)
				{
				case 0:
				case 1:
					// If the other half ran dry, the whole buffer has underflowed, so the loop ends at once.
					if (loop[id ^ 1] == false)
					{
						mStopRequested = true;
					}
					else if (FillCallback != null)
					{
						// FillCallback refills the buffer; the loop ends on an underflow or at the end
						// of the stream.
						loop[id] = mFillCallback(id, mPrimaryBuffer);
					}
					break;
				// There are only two events, so WaitAny never returns 2.
				case 2:
					mStopRequested = true;
					break;
				}

				if (mStopRequested) break;
			}

			mStopRequested = true;
			mIsRunning = false;
		}

		private Notify mNotify;
		private AutoResetEvent[] mAutoResetEvents;
		private Microsoft.DirectX.DirectSound.Buffer mPrimaryBuffer;
        private BufferCallback mFillCallback;
        
        // The listener thread
        private Thread mReceiverThread;
        private bool mIsRunning;
        private bool mStopRequested;
	}
}
