// Stand-in for the Rewired input plug-in (Rewired): keyboard key codes (numbered like Unity's KeyCode) and the
// keyboard's element names, which the game saves its key binds by.
using System.Collections.Generic;

namespace Rewired
{
    public enum KeyboardKeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        F13 = 294,
        F14 = 295,
        F15 = 296,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Help = 315,
        Print = 316,
        SysReq = 317,
        Break = 318,
        Menu = 319
    }

    // The keyboard's elements in order: each key's element identifier id is its key code number.
    internal static class KeyboardKeys
    {
        internal static readonly KeyValuePair<KeyboardKeyCode, string>[] all = Build();

        static KeyValuePair<KeyboardKeyCode, string>[] Build()
        {
            var keys = new List<KeyValuePair<KeyboardKeyCode, string>>();
            void Add(KeyboardKeyCode code, string name) => keys.Add(new KeyValuePair<KeyboardKeyCode, string>(code, name));

            for (KeyboardKeyCode c = KeyboardKeyCode.A; c <= KeyboardKeyCode.Z; c++)
                Add(c, ((char)('A' + (c - KeyboardKeyCode.A))).ToString());
            for (KeyboardKeyCode c = KeyboardKeyCode.Alpha0; c <= KeyboardKeyCode.Alpha9; c++)
                Add(c, ((char)('0' + (c - KeyboardKeyCode.Alpha0))).ToString());
            for (KeyboardKeyCode c = KeyboardKeyCode.Keypad0; c <= KeyboardKeyCode.Keypad9; c++)
                Add(c, "Keypad " + (c - KeyboardKeyCode.Keypad0));
            Add(KeyboardKeyCode.KeypadPeriod, "Keypad .");
            Add(KeyboardKeyCode.KeypadDivide, "Keypad /");
            Add(KeyboardKeyCode.KeypadMultiply, "Keypad *");
            Add(KeyboardKeyCode.KeypadMinus, "Keypad -");
            Add(KeyboardKeyCode.KeypadPlus, "Keypad +");
            Add(KeyboardKeyCode.KeypadEnter, "Keypad Enter");
            Add(KeyboardKeyCode.KeypadEquals, "Keypad =");
            Add(KeyboardKeyCode.Space, "Space");
            Add(KeyboardKeyCode.Backspace, "Backspace");
            Add(KeyboardKeyCode.Tab, "Tab");
            Add(KeyboardKeyCode.Clear, "Clear");
            Add(KeyboardKeyCode.Return, "Return");
            Add(KeyboardKeyCode.Pause, "Pause");
            Add(KeyboardKeyCode.Escape, "ESC");
            Add(KeyboardKeyCode.Exclaim, "!");
            Add(KeyboardKeyCode.DoubleQuote, "\"");
            Add(KeyboardKeyCode.Hash, "#");
            Add(KeyboardKeyCode.Dollar, "$");
            Add(KeyboardKeyCode.Ampersand, "&");
            Add(KeyboardKeyCode.Quote, "'");
            Add(KeyboardKeyCode.LeftParen, "(");
            Add(KeyboardKeyCode.RightParen, ")");
            Add(KeyboardKeyCode.Asterisk, "*");
            Add(KeyboardKeyCode.Plus, "+");
            Add(KeyboardKeyCode.Comma, ",");
            Add(KeyboardKeyCode.Minus, "-");
            Add(KeyboardKeyCode.Period, ".");
            Add(KeyboardKeyCode.Slash, "/");
            Add(KeyboardKeyCode.Colon, ":");
            Add(KeyboardKeyCode.Semicolon, ";");
            Add(KeyboardKeyCode.Less, "<");
            Add(KeyboardKeyCode.Equals, "=");
            Add(KeyboardKeyCode.Greater, ">");
            Add(KeyboardKeyCode.Question, "?");
            Add(KeyboardKeyCode.At, "@");
            Add(KeyboardKeyCode.LeftBracket, "[");
            Add(KeyboardKeyCode.Backslash, "\\");
            Add(KeyboardKeyCode.RightBracket, "]");
            Add(KeyboardKeyCode.Caret, "^");
            Add(KeyboardKeyCode.Underscore, "_");
            Add(KeyboardKeyCode.BackQuote, "`");
            Add(KeyboardKeyCode.Delete, "Delete");
            Add(KeyboardKeyCode.UpArrow, "Up Arrow");
            Add(KeyboardKeyCode.DownArrow, "Down Arrow");
            Add(KeyboardKeyCode.RightArrow, "Right Arrow");
            Add(KeyboardKeyCode.LeftArrow, "Left Arrow");
            Add(KeyboardKeyCode.Insert, "Insert");
            Add(KeyboardKeyCode.Home, "Home");
            Add(KeyboardKeyCode.End, "End");
            Add(KeyboardKeyCode.PageUp, "Page Up");
            Add(KeyboardKeyCode.PageDown, "Page Down");
            for (KeyboardKeyCode c = KeyboardKeyCode.F1; c <= KeyboardKeyCode.F15; c++)
                Add(c, "F" + (c - KeyboardKeyCode.F1 + 1));
            Add(KeyboardKeyCode.Numlock, "Numlock");
            Add(KeyboardKeyCode.CapsLock, "Caps Lock");
            Add(KeyboardKeyCode.ScrollLock, "Scroll Lock");
            Add(KeyboardKeyCode.RightShift, "Right Shift");
            Add(KeyboardKeyCode.LeftShift, "Left Shift");
            Add(KeyboardKeyCode.RightControl, "Right Control");
            Add(KeyboardKeyCode.LeftControl, "Left Control");
            Add(KeyboardKeyCode.RightAlt, "Right Alt");
            Add(KeyboardKeyCode.LeftAlt, "Left Alt");
            Add(KeyboardKeyCode.RightCommand, "Right Command");
            Add(KeyboardKeyCode.LeftCommand, "Left Command");
            Add(KeyboardKeyCode.LeftWindows, "Left Windows");
            Add(KeyboardKeyCode.RightWindows, "Right Windows");
            Add(KeyboardKeyCode.AltGr, "Alt Gr");
            Add(KeyboardKeyCode.Help, "Help");
            Add(KeyboardKeyCode.Print, "Print");
            Add(KeyboardKeyCode.SysReq, "Sys Req");
            Add(KeyboardKeyCode.Break, "Break");
            Add(KeyboardKeyCode.Menu, "Menu");
            return keys.ToArray();
        }
    }
}
