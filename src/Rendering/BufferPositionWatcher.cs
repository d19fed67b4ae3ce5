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

			BufferPositionWatcher thisref = this;

            AutoResetEvent[] autoResetEvents = new AutoResetEvent[2] 
                {new AutoResetEvent(true), new AutoResetEvent(true)};

            thisref.mAutoResetEvents = autoResetEvents;

            BufferPositionNotify[] bufferPositionNotifyArray = new BufferPositionNotify[mAutoResetEvents.Length];

            // 버퍼 크기의 절반과 버퍼 끝에 도달하고 포지션 노티파이를 초기화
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

		// 강제 종료
		public void Release()
		{
			// 쓰레드 종료 파라메터 무시, 강제 종료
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
			// 이벤트를 비활성화합니다.
			mAutoResetEvents[0].Reset();
			mAutoResetEvents[1].Reset();

			bool[] loop = new bool[2] { true, true };
			while (true)
			{
				// mAutoResetEvents의 요소가 여러 개 일 경우 그 중에 하나라도
				// 신호를 받게되면 두 번째 인수를 확인합니다.
                int id = WaitHandle.WaitAny(mAutoResetEvents, 50, true);

                // 강제 종료 지정 여부를 확인합니다.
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
					// 부족해지면 버퍼 전부 언더플로 합니다. 언더플로 했으니 무한 루프를 즉시 끕니다.
					if (loop[id ^ 1] == false)
					{
						mStopRequested = true;
					}
					else if (FillCallback != null)
					{
						// 버퍼를 채워주기 위해 FillCallback을 호출합니다.
						// 언더플로되거나 스트리밍이 끝나면 루프를 종료합니다.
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
        
        // 스레드
        private Thread mReceiverThread;
        private bool mIsRunning;
        private bool mStopRequested;
	}
}
