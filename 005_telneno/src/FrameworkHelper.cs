/*
 * Disposes an object when it is non-null and swallows any exception Dispose throws.
 */
using System;

namespace telneno {
	public static class FrameworkHelper {

		public static void SafeDispose( IDisposable iDisposable ) {
			try {
				if ( iDisposable != null ) {
					iDisposable.Dispose();
				}
			} catch ( Exception ) {
				// ignore
			}
		}

	}
}
