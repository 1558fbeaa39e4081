/*
 * Wraps Monitor on a given object so a using block can hold it: the constructor enters with no
 * time limit and Dispose exits. _isLocked turns every lock method into a no-op while held and
 * Unlock into a no-op when not held, so the monitor is entered at most once per instance and
 * exited once per entry.
 */
using System;
using System.Threading;
using melvimex;

// 生成時にロックし、Dispose でロックを解放する
internal class TimedLock : IDisposable
{
	private object _syncObject;
	private bool _isLocked;

	public TimedLock(object syncObject)
	{
		_syncObject = syncObject;
		_isLocked = false;
		Lock();
	}

	public bool HoldsLock()
	{
		return _isLocked;
	}

	/// <summary>
	/// Returns an empty string while the lock is held and null otherwise.
	/// </summary>
	public string GetStatusText()
	{
		string text;
		if (_isLocked)
			text = string.Empty;
		else
			text = null;
		return text;
	}

	public void LockWithTimeout(TimeSpan timeout)
	{
		if (!_isLocked)
		{
			// Unlike TryLock, a timeout throws ApplicationException instead of returning false.
			if (!Monitor.TryEnter(_syncObject, timeout))
				throw new ApplicationException("lock timeout");
			_isLocked = true;
		}
	}

	public void Lock()
	{
		if (!_isLocked)
		{
			if (!Monitor.TryEnter(_syncObject, Timeout.Infinite))
				throw new ApplicationException("lock timeout");
			_isLocked = true;
		}
	}

	public void LockWithTimeout(int milliseconds)
	{
		if (!_isLocked)
		{
			if (!Monitor.TryEnter(_syncObject, milliseconds))
				throw new ApplicationException("lock timeout");
			_isLocked = true;
		}
	}

	public bool TryLock(TimeSpan timeout)
	{
		if (!_isLocked)
		{
			if (!Monitor.TryEnter(_syncObject, timeout))
				return false;
			_isLocked = true;
		}
		return true;
	}

	public bool TryLock(int milliseconds)
	{
		if (!_isLocked)
		{
			if (!Monitor.TryEnter(_syncObject, milliseconds))
				return false;
			_isLocked = true;
		}
		return true;
	}

	public void Unlock()
	{
		if (_isLocked)
		{
			_isLocked = false;
			Monitor.Exit(_syncObject);
		}
	}

	protected virtual void ReleaseOnDispose(bool disposing)
	{
		if (disposing)
		{
			if (_isLocked)
			{
				_isLocked = false;
				Monitor.Exit(_syncObject);
			}
		}
	}

	public void Dispose()
	{
		ReleaseOnDispose(true);
		GC.SuppressFinalize(this);
	}
}
