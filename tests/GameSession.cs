using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using GameLib.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tangram.Tests
{
    /// <summary>
    /// Runs the real game as Program starts it, in a real window (Xvfb), while a test script plays
    /// it through the virtual controller. The script runs on its own thread in lock step with the
    /// game: the game waits inside this component's Update while the script acts, so the script
    /// sees one frame at a time.
    /// </summary>
    public class GameSession : GameComponent
    {
        private readonly SemaphoreSlim mToScript = new SemaphoreSlim(0);
        private readonly SemaphoreSlim mToGame = new SemaphoreSlim(0);
        private readonly Action<GameSession> mScript;
        private Thread mScriptThread;
        private Exception mFailure;
        private bool mScriptDone;
        private bool mExitExpected;
        private DateTime mScriptDoneAt;

        public TangramGame TheGame { get; private set; }

        private GameSession(TangramGame game, Action<GameSession> script) : base(game)
        {
            TheGame = game;
            mScript = script;
        }

        /// <summary>A fresh folder for the players' saves and the game data.</summary>
        public static string newDataDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tangram-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Starts the game in a process of its own (MonoGame runs one game a process) with its
        /// saves in dataDir, and plays the script, a lambda that captures nothing, to its end.
        /// </summary>
        public static void play(string dataDir, Action<GameSession> script)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet");
            foreach (string arg in new[] { "exec", typeof(GameSession).Assembly.Location,
                                           script.Method.DeclaringType.AssemblyQualifiedName, script.Method.Name })
            {
                info.ArgumentList.Add(arg);
            }
            info.Environment["TANGRAM_DATA_DIR"] = dataDir;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> errors = process.StandardError.ReadToEndAsync();
                bool ended = process.WaitForExit(5 * 60 * 1000);
                if (!ended)
                {
                    process.Kill(true);
                }
                Assert.True(ended && process.ExitCode == 0, "the game run failed:\n" + errors.Result + output.Result);
            }
        }

        /// <summary>The child process: runs the game with the script named by the arguments.</summary>
        public static int Main(string[] args)
        {
            Type type = Type.GetType(args[0], true);
            MethodInfo method = type.GetMethod(args[1], BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            FieldInfo singleton = type.GetField("<>9", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            object target = method.IsStatic ? null : singleton.GetValue(null);
            Action<GameSession> script = s => method.Invoke(target, new object[] { s });
            try
            {
                using (TangramGame game = new TangramGame())
                {
                    GameSession session = new GameSession(game, script);
                    game.Components.Add(session);
                    game.Run();
                    if (session.mFailure != null)
                    {
                        ExceptionDispatchInfo.Capture(session.mFailure).Throw();
                    }
                    if (!session.mScriptDone && !session.mExitExpected)
                    {
                        throw new Exception("the game ended before the script");
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e is TargetInvocationException ? e.InnerException : e);
                return 1;
            }
            return 0;
        }

        public override void Update(GameTime gameTime)
        {
            if (mScriptDone)
            {
                if (mExitExpected && mFailure == null && DateTime.UtcNow > mScriptDoneAt.AddSeconds(30))
                {
                    mFailure = new Exception("the game did not end by itself");
                }
                if (!mExitExpected || mFailure != null)
                {
                    Game.Exit();
                }
                return;
            }
            if (mScriptThread == null)
            {
                mScriptThread = new Thread(runScript);
                mScriptThread.IsBackground = true;
                mScriptThread.Start();
            }
            else
            {
                mToScript.Release();
            }
            mToGame.Wait();
        }

        private void runScript()
        {
            try
            {
                Assert.True(VirtualController.attach(), "the controller stand-in attaches");
                waitUntil(() => GamePad.GetState(PlayerIndex.One).IsConnected, "the controller is connected");
                mScript(this);
            }
            catch (Exception e)
            {
                mFailure = e;
            }
            mScriptDoneAt = DateTime.UtcNow;
            mScriptDone = true;
            mToGame.Release();
        }

        /// <summary>Lets the game run the given number of frames.</summary>
        public void frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                mToGame.Release();
                mToScript.Wait();
            }
        }

        /// <summary>Lets the game run until the condition holds, failing after the time limit.</summary>
        public void waitUntil(Func<bool> condition, string what, double seconds = 30)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting until " + what);
                frames(1);
            }
        }

        /// <summary>Presses and releases buttons on the controller, a few frames each.</summary>
        public void press(Buttons buttons)
        {
            hold(buttons, Vector2.Zero, Vector2.Zero, 4);
            hold(0, Vector2.Zero, Vector2.Zero, 4);
        }

        /// <summary>Presses buttons again and again, as a player does, until the condition holds.</summary>
        public void pressUntil(Buttons buttons, Func<bool> condition, string what)
        {
            waitUntil(() =>
            {
                if (condition())
                {
                    return true;
                }
                press(buttons);
                return condition();
            }, what);
        }

        /// <summary>Holds buttons and sticks for a number of frames.</summary>
        public void hold(Buttons buttons, Vector2 leftStick, Vector2 rightStick, int frameCount)
        {
            VirtualController.setState(buttons, leftStick, rightStick);
            frames(frameCount);
        }

        /// <summary>Moves the menu selection down by the given number of entries.</summary>
        public void down(int count)
        {
            for (int i = 0; i < count; i++)
            {
                hold(0, new Vector2(0, -1), Vector2.Zero, 4);
                hold(0, Vector2.Zero, Vector2.Zero, 4);
            }
        }

        /// <summary>From now on the game is to end by itself; the script may wait for it.</summary>
        public void expectExit()
        {
            mExitExpected = true;
        }

        /// <summary>The dialog on top of the dialog stack, or null.</summary>
        public Dialog2DBase TopDialog
        {
            get
            {
                List<Dialog2DBase> stack = GameSession.field<List<Dialog2DBase>>(TheGame.Dialogs, "mStack");
                return stack.Count > 0 ? stack[stack.Count - 1] : null;
            }
        }

        /// <summary>Reads a private field of the game's own objects.</summary>
        public static T field<T>(object obj, string name)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                {
                    return (T)f.GetValue(obj);
                }
            }
            throw new MissingFieldException(obj.GetType().Name, name);
        }
    }
}
