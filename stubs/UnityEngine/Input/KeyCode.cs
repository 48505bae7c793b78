// Stand-in for UnityEngine.KeyCode (legacy input): the keys the game names. Keys that type a
// character carry that character's code; the keypad keys follow after the character range.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Plus = '+',
        Minus = '-',
        Equals = '=',
        T = 't',
        KeypadMinus = 256,
        KeypadPlus = 257,
    }
}
