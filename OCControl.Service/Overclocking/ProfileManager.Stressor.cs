/*
 * Runs CPU or GPU stability tests on a background thread and publishes progress, outcome and error
 * code through static properties that callers poll. Start validates the profile, resets the shared
 * state and starts a worker thread. The worker asks a tuner to begin, drives ReportProgress until
 * it reaches 100 or is aborted, then sets progress to 100 and calls StopTest. CPU runs add one
 * random-byte load thread per logical processor, while GPU runs launch GpuStressor.exe under a
 * named global mutex. Abort raises a flag and waits until the worker finishes.
 */
using Microsoft.Win32;
using static OCControl.Contracts.Overclocking;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace OCControl.Services.Overclocking
{
  internal static partial class ProfileManager
  {
    #region Nested Classes

    private sealed partial class NvidiaGpuTuner: IGpuTuner
    {
      #region Methods

      /// <summary>
      /// Returns true without tuning when the GPU is not overclockable; otherwise the result of
      /// Tune decides whether the test proceeds.
      /// </summary>
      public bool StartTest( Profile.GpuData gpu )
      {
        return !_info.IsOverclockable || Tune( gpu );
      }

      public void StopTest()
      {
        // Reapplies the stored profile whose Id matches ActiveProfile, replacing whatever Tune set
        // for the test.
        ActivateProfile( _profiles.Find( p => p.Id == ActiveProfile.Id ) );
      }

      /// <summary>
      /// Advances one percent every 300 ms and never reports failure, so a run from 1 to 100 takes
      /// 99 calls, about 30 seconds, unless aborted.
      /// </summary>
      public void ReportProgress( ref int percentage, out bool result )
      {
        Thread.Sleep( 300 );
        ++percentage;
        result = true;
      }

      #endregion
    }

    public static class Stressor
    {
      #region Enums

      /// <summary>
      /// Set by the worker: Unknown for a tuner or process failure, IncompatibleMode when StartTest
      /// refuses, UserAbort when Abort was called.
      /// </summary>
      public enum ErrorCodes
      {
        None = 0,
        Unknown,
        UserAbort,
        IncompatibleMode
      }

      #endregion

      #region Properties

      /// <summary>
      /// A value of 100 means idle. Start sets it to 1 and the worker sets it back to 100 at the
      /// end, and IsTesting is derived from it.
      /// </summary>
      public static int ProgressPercentage
      {
        [MethodImpl( MethodImplOptions.NoInlining )] get;
        private set;
      } = 100;

      public static bool Result
      {
        [MethodImpl( MethodImplOptions.NoInlining )] get;
        private set;
      } = true;

      public static bool IsTesting
      {
        [MethodImpl( MethodImplOptions.NoInlining )]
        get => ProgressPercentage < 100;
      }

      /// <summary>
      /// Cleared by Start and set by Abort; read by the worker loop and by the CPU load threads.
      /// </summary>
      private static bool IsAborted
      {
        [MethodImpl( MethodImplOptions.NoInlining )] get;
        set;
      }

      public static ErrorCodes Error
      {
        [MethodImpl( MethodImplOptions.NoInlining )] get;
        private set;
      } = ErrorCodes.None;

      #endregion
      
      #region Methods

      public static bool Start( Profile.CpuData cpu )
      {
        // Fails when profiles are locked, or when an overclockable CPU gets invalid data; a CPU
        // that is not overclockable skips validation.
        if( IsProfileLocked || _cpuTuner.Info.IsOverclockable && !_cpuTuner.IsValid( cpu ) )
        {
          return false;
        }

        // Reset before the thread starts, so IsTesting is already true when Start returns.
        ProgressPercentage = 1;
        Result             = true;
        IsAborted          = false;
        Error              = ErrorCodes.None;

        new Thread( () =>
                    {
                      if( _cpuTuner.StartTest( cpu ) )
                      {
                        // Each load thread exits once ProgressPercentage reaches 100 or IsAborted
                        // is set.
                        for( int i = 0; i < Environment.ProcessorCount; i++ )
                        {
                          // Load threads get a 2 KB maximum stack size and below-normal priority,
                          // while the thread driving progress runs above normal.
                          new Thread( () =>
                                      {
                                        using( RandomNumberGenerator rng = RandomNumberGenerator.Create() )
                                        {
                                          byte[] bytes = new byte[ 1024 * 4 ];
                                          while( IsTesting && !IsAborted )
                                          {
                                            rng.GetBytes( bytes );
                                          }
                                        }
                                      },
                                      1024 * 2 )
                          {
                            Priority = ThreadPriority.BelowNormal
                          }.Start();
                        }

                        // ProgressPercentage is published before each ReportProgress call, so it
                        // trails i by one step; only the tuner advances i.
                        for( int i = ProgressPercentage; i < 100 && !IsAborted; )
                        {
                          ProgressPercentage = i;
                          _cpuTuner.ReportProgress( ref i, out bool ok );

                          if( !ok )
                          {
                            Result = false;
                            Error  = ErrorCodes.Unknown;
                            break;
                          }
                        }
                      } else
                      {
                        Result = false;
                        Error  = ErrorCodes.IncompatibleMode;
                      }

                      // Checked last, so UserAbort replaces any earlier error code.
                      if( IsAborted )
                      {
                        Result = false;
                        Error  = ErrorCodes.UserAbort;
                      }

                      // Ending IsTesting here stops the load threads and releases Abort's wait,
                      // before StopTest runs.
                      ProgressPercentage = 100;
                      _cpuTuner.StopTest();
                    } )
        {
          Priority = ThreadPriority.AboveNormal
        }.Start();

        return true;
      }

      public static bool Start( Profile.GpuData gpu, int gpuIndex )
      {
        // Bounds-checks gpuIndex before indexing _gpuTuners.
        if( IsProfileLocked || gpuIndex < 0 || gpuIndex >= _gpuTuners.Count || !_gpuTuners[ gpuIndex ].IsValid( gpu ) )
        {
          return false;
        }

        ProgressPercentage = 1;
        Result             = true;
        IsAborted          = false;
        Error              = ErrorCodes.None;

        new Thread( () =>
                    {
                      IGpuTuner tuner = _gpuTuners[ gpuIndex ];

                      if( tuner.StartTest( gpu ) )
                      {
                        // The named global mutex allows only one holder to launch GpuStressor.exe.
                        // WaitOne(0) does not block, and an abandoned mutex counts as acquired. If
                        // it is not acquired, process stays null and the first loop pass fails
                        // with Unknown.
                        using( Mutex mutex = new Mutex( false, "Global\\GpuStressor.exe-17832nf8rjnv32osk789" ) )
                        {
                          bool ok = false;
                          try
                          {
                            if( mutex.WaitOne( 0 ) )
                            {
                              ok = true;
                            }
                          }
                          catch( AbandonedMutexException )
                          {
                            ok = true;
                          }

                          try
                          {
                            // Exceptions from launching the process or reading HasExited reach the
                            // catch below and are recorded as Unknown.
                            using( Process process = ok ? Process.Start( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, @"GpuStressor.exe" ) ) : null )
                            {
                              for( int i = ProgressPercentage; i < 100 && !IsAborted; )
                              {
                                ProgressPercentage = i;
                                tuner.ReportProgress( ref i, out bool passed );

                                // A pass fails if the tuner reports failure, the stressor never
                                // started, or it has already exited.
                                if( !passed || process == null || process.HasExited )
                                {
                                  Result = false;
                                  Error  = ErrorCodes.Unknown;
                                  break;
                                }
                              }
                            }
                          }
                          catch
                          {
                            Result = false;
                            Error  = ErrorCodes.Unknown;
                          }
                        }
                      } else
                      {
                        Result = false;
                        Error  = ErrorCodes.IncompatibleMode;
                      }

                      if( IsAborted )
                      {
                        Result = false;
                        Error  = ErrorCodes.UserAbort;
                      }

                      ProgressPercentage = 100;
                      tuner.StopTest();
                    } )
        {
          Priority = ThreadPriority.AboveNormal
        }.Start();

        return true;
      }

      /// <summary>
      /// Keeps setting the flag until the worker sets ProgressPercentage to 100, and returns at
      /// once if no test is running.
      /// </summary>
      public static void Abort()
      {
        while( IsTesting )
        {
          IsAborted = true;
        }
      }

      #endregion
    }

    /// <summary>
    /// The CPU tuner contract: profile management plus the StartTest, ReportProgress and StopTest
    /// hooks that Stressor drives.
    /// </summary>
    private interface ICpuTuner
    {
      #region Properties

      CpuInfo Info          { get; }
      int     MaxProfiles   { get; }
      bool    IsManualModeDisabled { get; }

      #endregion

      #region Methods

      bool LoadPredefinedProfiles();
      bool ActivateProfile( Profile profile, out bool rebootRequired );
      bool CreateProfile( Profile profile );
      bool ModifyProfile( Profile profile );
      void DeleteProfile( Guid   profileId );
      bool IsValid( Profile.CpuData    cpu );
      bool IsValid( Profile.MemoryData memory );
      bool StartTest( Profile.CpuData cpu );
      void StopTest();
      void ReportProgress( ref int percentage, out bool result );

      #endregion
    }

    /// <summary>
    /// The GPU counterpart, which Stressor looks up by index in _gpuTuners.
    /// </summary>
    private interface IGpuTuner
    {
      #region Properties

      GpuInfo Info { get; }

      #endregion

      #region Methods

      bool ActivateProfile( Profile profile );
      bool IsValid( Profile.GpuData    gpu );
      bool StartTest( Profile.GpuData  gpu );
      void StopTest();
      void ReportProgress( ref int percentage, out bool result );

      #endregion
    }

    #endregion
  }
}
