using Godot;

namespace TordaTix
{
    /// <summary>
    /// Static class to handle printing to the console.
    /// </summary>
    public static class TordaTixLogger
    {
        /// <summary>
        /// Print a message to the console.
        /// </summary>
        /// <param name="message">The message to print</param>
        public static void Print(string message)
        {
            // Every message carries the add-on prefix so its output can be told apart in the
            // shared console.
            GD.PrintS($"[TordaTix] {message}");
        }

        /// <summary>
        /// Print an error message to the console.
        /// </summary>
        /// <param name="message">The message to print</param>
        public static void PrintErr(string message)
        {
            // Uses the error channel so the message shows as an error in the editor output.
            GD.PrintErr($"[TordaTix] {message}");
        }
    }
}
