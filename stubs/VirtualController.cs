// Stand-in for a game controller: an SDL virtual game controller inside the game's process, which
// MonoGame's GamePad.GetState sees as a real one (PlayerIndex.One when no other is plugged in).
// Started by the .NET startup hook below: DOTNET_STARTUP_HOOKS=<game folder>/Stubs.dll. Once MonoGame
// has started SDL it attaches the controller and every 16 ms feeds it from the keyboard (the game
// window must have the keyboard focus). Keys (positions on a US keyboard; each stick key = full deflection):
//   left stick   W A S D  or the arrow keys        right stick   I J K L
//   A            Space                             B             Backspace or Escape
//   X            X                                 Y             Y
//   Back         Tab                               Start         Enter (or keypad Enter)
//   Guide        Home                              left / right shoulder   Q / E
//   left / right stick click   F / H               D-pad         keypad 8 4 2 6
// Tests call VirtualController.attach() and setState(...) directly; release() hands back to the keyboard.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/// <summary>.NET startup hook (DOTNET_STARTUP_HOOKS): attaches the virtual controller and feeds it from the keyboard.</summary>
public static class StartupHook
{
    public static void Initialize()
    {
        new Thread(VirtualController.runKeyboardLoop) { IsBackground = true, Name = "VirtualController" }.Start();
    }
}

/// <summary>The SDL virtual game controller, driven by the keyboard or by a test.</summary>
public static unsafe class VirtualController
{
    private const uint SDL_INIT_JOYSTICK_AND_CONTROLLER = 0x200 | 0x2000;
    private const int BUTTON_COUNT = 15;    // SDL_CONTROLLER_BUTTON_A .. DPAD_RIGHT, in SDL's order:
    private static readonly Buttons[] BUTTONS = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton,
        Buttons.Start, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
        Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };
    private static readonly int[][] BUTTON_KEYS = { new[] { 44 }, new[] { 42, 41 }, new[] { 27 }, new[] { 28 }, new[] { 43 },
        new[] { 74 }, new[] { 40, 88 }, new[] { 9 }, new[] { 11 }, new[] { 20 }, new[] { 8 }, new[] { 96 }, new[] { 90 },
        new[] { 92 }, new[] { 94 } };   // SDL scancodes, see the key table above
    private static readonly int[][] STICK_KEYS = { new[] { 4, 80 }, new[] { 7, 79 }, new[] { 26, 82 }, new[] { 22, 81 },
        new[] { 13 }, new[] { 15 }, new[] { 12 }, new[] { 14 } };    // left stick left/right/up/down, right stick

    [StructLayout(LayoutKind.Sequential)]
    private struct VirtualJoystickDesc  // SDL_VirtualJoystickDesc, version 1 (SDL 2.24+)
    {
        public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
        public uint button_mask, axis_mask;
        public IntPtr name, userdata, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
    }

    private static readonly object mLock = new object();
    private static IntPtr mLib, mJoystick;
    private static int mInstanceId;
    private static volatile bool mTestDriven;
    private static delegate* unmanaged<uint, uint> SDL_WasInit;
    private static delegate* unmanaged<VirtualJoystickDesc*, int> SDL_JoystickAttachVirtualEx;
    private static delegate* unmanaged<int, IntPtr> SDL_JoystickOpen;
    private static delegate* unmanaged<IntPtr, int> SDL_JoystickInstanceID;
    private static delegate* unmanaged<int, IntPtr> SDL_JoystickFromInstanceID;
    private static delegate* unmanaged<IntPtr, int, short, int> SDL_JoystickSetVirtualAxis;
    private static delegate* unmanaged<IntPtr, int, byte, int> SDL_JoystickSetVirtualButton;
    private static delegate* unmanaged<void> SDL_LockJoysticks, SDL_UnlockJoysticks, SDL_JoystickUpdate;
    private static delegate* unmanaged<int*, byte*> SDL_GetKeyboardState;
    private static delegate* unmanaged<byte*, byte*, int> SDL_SetHint;
    private static delegate* unmanaged<IntPtr> SDL_GetError;

    /// <summary>Attaches the controller once MonoGame has started SDL; true when it is attached.</summary>
    public static bool attach()
    {
        lock (mLock)
        {
            if (!sdlStarted()) return false;
            if (isOpen()) return true;
            VirtualJoystickDesc desc = new VirtualJoystickDesc { version = 1, type = 1 /* game controller */, naxes = 6, nbuttons = BUTTON_COUNT };
            int index = SDL_JoystickAttachVirtualEx(&desc);
            mJoystick = index < 0 ? IntPtr.Zero : SDL_JoystickOpen(index);
            if (mJoystick == IntPtr.Zero)
            {
                Console.Error.WriteLine("VirtualController: " + Marshal.PtrToStringUTF8(SDL_GetError()));
                return false;
            }
            mInstanceId = SDL_JoystickInstanceID(mJoystick);
            fixed (byte* name = "SDL_JOYSTICK_ALLOW_BACKGROUND_EVENTS\0"u8, value = "1\0"u8)
            {
                SDL_SetHint(name, value);   // a test drives it also when the window has no focus
            }
            return true;
        }
    }

    /// <summary>Sets the pressed buttons and the sticks (XNA directions, -1..1) until release().</summary>
    public static void setState(Buttons pressed, Vector2 leftStick = default, Vector2 rightStick = default)
    {
        mTestDriven = true;
        if (!attach()) throw new InvalidOperationException("VirtualController: MonoGame has not started SDL yet");
        apply(pressed, leftStick, rightStick);
        SDL_JoystickUpdate();
    }

    /// <summary>Releases everything and hands the controller back to the keyboard.</summary>
    public static void release()
    {
        if (attach())
        {
            apply(0, Vector2.Zero, Vector2.Zero);
            SDL_JoystickUpdate();
        }
        mTestDriven = false;
    }

    internal static void runKeyboardLoop()
    {
        try
        {
            keyboardLoop();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("VirtualController stopped: " + e.Message);
        }
    }

    private static void keyboardLoop()
    {
        while (true)
        {
            if (!mTestDriven && attach())
            {
                byte* keys = SDL_GetKeyboardState(null);
                Buttons pressed = 0;
                for (int i = 0; i < BUTTON_COUNT; i++)
                {
                    if (BUTTON_KEYS[i].Any(k => keys[k] != 0)) pressed |= BUTTONS[i];
                }
                float[] s = STICK_KEYS.Select(ks => ks.Any(k => keys[k] != 0) ? 1f : 0f).ToArray();
                apply(pressed, new Vector2(s[1] - s[0], s[2] - s[3]), new Vector2(s[5] - s[4], s[6] - s[7]));
            }
            Thread.Sleep(16);
        }
    }

    private static void apply(Buttons pressed, Vector2 leftStick, Vector2 rightStick)
    {
        lock (mLock)
        {
            SDL_LockJoysticks();
            if (isOpen())
            {
                for (int i = 0; i < BUTTON_COUNT; i++)
                {
                    SDL_JoystickSetVirtualButton(mJoystick, i, (byte)((pressed & BUTTONS[i]) != 0 ? 1 : 0));
                }
                float[] axes = { leftStick.X, -leftStick.Y, rightStick.X, -rightStick.Y };   // SDL's y points down
                for (int i = 0; i < 4; i++)
                {
                    SDL_JoystickSetVirtualAxis(mJoystick, i, (short)Math.Clamp(axes[i] * 32768f, -32768f, 32767f));
                }
            }
            SDL_UnlockJoysticks();
        }
    }

    private static bool isOpen()
    {
        return mJoystick != IntPtr.Zero && SDL_JoystickFromInstanceID(mInstanceId) == mJoystick;
    }

    /// <summary>Finds the SDL library MonoGame loaded; true once it has started the joystick and controller parts.</summary>
    private static bool sdlStarted()
    {
        if (mLib == IntPtr.Zero)
        {
            Assembly monoGame = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "MonoGame.Framework");
            FieldInfo field = monoGame?.GetType("Sdl")?.GetField("NativeLibrary", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            IntPtr lib = field == null ? IntPtr.Zero : (IntPtr)field.GetValue(null);
            if (lib == IntPtr.Zero) return false;
            SDL_WasInit = (delegate* unmanaged<uint, uint>)NativeLibrary.GetExport(lib, "SDL_WasInit");
            SDL_JoystickAttachVirtualEx = (delegate* unmanaged<VirtualJoystickDesc*, int>)NativeLibrary.GetExport(lib, "SDL_JoystickAttachVirtualEx");
            SDL_JoystickOpen = (delegate* unmanaged<int, IntPtr>)NativeLibrary.GetExport(lib, "SDL_JoystickOpen");
            SDL_JoystickInstanceID = (delegate* unmanaged<IntPtr, int>)NativeLibrary.GetExport(lib, "SDL_JoystickInstanceID");
            SDL_JoystickFromInstanceID = (delegate* unmanaged<int, IntPtr>)NativeLibrary.GetExport(lib, "SDL_JoystickFromInstanceID");
            SDL_JoystickSetVirtualAxis = (delegate* unmanaged<IntPtr, int, short, int>)NativeLibrary.GetExport(lib, "SDL_JoystickSetVirtualAxis");
            SDL_JoystickSetVirtualButton = (delegate* unmanaged<IntPtr, int, byte, int>)NativeLibrary.GetExport(lib, "SDL_JoystickSetVirtualButton");
            SDL_LockJoysticks = (delegate* unmanaged<void>)NativeLibrary.GetExport(lib, "SDL_LockJoysticks");
            SDL_UnlockJoysticks = (delegate* unmanaged<void>)NativeLibrary.GetExport(lib, "SDL_UnlockJoysticks");
            SDL_JoystickUpdate = (delegate* unmanaged<void>)NativeLibrary.GetExport(lib, "SDL_JoystickUpdate");
            SDL_GetKeyboardState = (delegate* unmanaged<int*, byte*>)NativeLibrary.GetExport(lib, "SDL_GetKeyboardState");
            SDL_SetHint = (delegate* unmanaged<byte*, byte*, int>)NativeLibrary.GetExport(lib, "SDL_SetHint");
            SDL_GetError = (delegate* unmanaged<IntPtr>)NativeLibrary.GetExport(lib, "SDL_GetError");
            mLib = lib;
        }
        return (SDL_WasInit(SDL_INIT_JOYSTICK_AND_CONTROLLER) & SDL_INIT_JOYSTICK_AND_CONTROLLER) == SDL_INIT_JOYSTICK_AND_CONTROLLER;
    }
}
