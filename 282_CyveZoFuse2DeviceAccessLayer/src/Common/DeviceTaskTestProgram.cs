/*
 * A console harness for DeviceTask. It starts two threads that each queue a roughly five-second,
 * console-printing job for both ears, so the interleaving of their output can be watched.
 * DeviceTask.Initialize is called before any Run. The other public methods queue sleeps of random
 * length under a task name and an ear side.
 */
using CyveZo.XPlatform.Common;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.DeviceAccessLayer.Common
{
    public class DeviceTaskTestProgram
    {
        public static void Main(String[] args)
        {
            Begin().Wait();
            // Begin returns as soon as both threads have started, so the jobs are still printing
            // when the program waits here for a key.
            Console.ReadKey();
        }

        public static async Task Begin()
        {
            DeviceTask.Initialize(null);

            try
            {
                Thread tha = new Thread(DoMeThreadA);
                Thread thb = new Thread(DoMeThreadB);

                tha.Start();
                thb.Start();

            }
            catch (Exception)
            {

            }
        }

        private static async void DoMeThreadB()
        {
            try
            {
                // Nothing awaits this async void method, so this catch is the only place where a
                // failure from Run is handled, and it is swallowed.
                await DeviceTask.Run(() => { DoMe("B"); }, "DoMe", EarSide.Both);

            }
            catch (Exception)
            {
            }
        }

        private static async void DoMeThreadA()
        {
            try
            {
                await DeviceTask.Run(() => { DoMe("A"); }, "DoMe", EarSide.Both);

            }
            catch (Exception)
            {
                
            }
        }

        private  static void DoMe(String name)
        {
                        // Counts down from 5 to 1, so each job prints its name five times at about
                        // one-second intervals.
                        for (int i = 5; i > 0; i--)
            {
                Task.Delay(TimeSpan.FromSeconds(1)).Wait();

                Console.WriteLine("Do Me: " + name);
            }
        }


        public static Task SynchronizeMonaural()
        {
            return DeviceTask.Run(TestSynchronize, "TestSynchronize", CyveZo.XPlatform.Common.EarSide.Both);
        }

        public static Task StartProgramMonaural()
        {
            return DeviceTask.Run(TestSynchronize, "TestStartPrograms", GetRandomEarSide());
        }

        private static CyveZo.XPlatform.Common.EarSide GetRandomEarSide()
        {

            // The upper bound of GetInt32 is exclusive, so this yields 1 or 2 cast to EarSide,
            // never 3.
            return (CyveZo.XPlatform.Common.EarSide)RandomNumberGenerator.GetInt32(1, 3);
        }

        private static void TestSynchronize()
        {
            // Blocks the calling thread for 1000 to 5999 ms.
            Task.Delay(RandomNumberGenerator.GetInt32(1000, 6000)).Wait();
        }

        private static void TestStartPrograms()
        {
            // Blocks for 1000 to 1999 ms.
            Task.Delay(RandomNumberGenerator.GetInt32(1000, 2000)).Wait();
        }
    }
}
