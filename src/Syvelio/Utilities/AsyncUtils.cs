/*
 * Extension helpers for async waits on Godot nodes: they run a task without awaiting it and log
 * what ends it, and they wait one frame, for a number of seconds on a timer, or until a condition
 * holds. The frame-based waits resume on the tree's ProcessFrame signal. The seconds wait adds a
 * one-shot Timer child to the node and frees it after its timeout. The node-free WaitUntil
 * overload polls on Task.Delay instead.
 */
using Godot;
using Syvelio.Foundation.Observability;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Syvelio.Utilities
{
    public static class AsyncUtils
    {
        /// <summary>
        /// Being async void, nothing awaits this, so both handlers keep exceptions from escaping: a
        /// cancellation is logged at Debug, and any other exception is logged at Error with its
        /// type, message and stack trace.
        /// </summary>
        public static async void FireAndForget(this Task task, string taskName)
        {
            try
            {
                await task;
            }
            catch (TaskCanceledException)
            {
                Log.Write($"A 'fire and forget' task with name '{taskName}' was canceled.", LogLevel.Debug, LogContext.None, toGodotLog: true);
            }
            catch (Exception e)
            {
                Log.Write($"A 'fire and forget' task with name '{taskName}' threw '{e.GetType().Name}' with message: '{e.Message}'.\n{e.StackTrace}", LogLevel.Error, LogContext.None, toGodotLog: true);
            }
        }

        /// <summary>
        /// Waits until the next frame begins.
        /// </summary>
        public static async Task WaitOneFrame(this Node self)
        {
            await self.ToSignal(self.GetTree(), SceneTree.SignalName.ProcessFrame);
        }

        /// <summary>
        /// Waits for a specified number of seconds (paused when the game is paused).
        /// </summary>
        public static async Task WaitForSeconds(this Node self, float seconds)
        {
            // Autostart starts the timer only once it enters the tree through AddChild below.
            Godot.Timer timer = new Godot.Timer() { Autostart = true, OneShot = true, WaitTime = seconds };
            self.AddChild(timer);
            await self.ToSignal(timer, Godot.Timer.SignalName.Timeout);
            // Frees the timer only after it fires, so nodes don't pile up across repeated waits.
            timer.QueueFree();
        }

        /// <summary>
        /// Waits until the specified condition is met.
        /// </summary>
        public static async Task WaitUntil(this Node self, Func<bool> condition, CancellationToken cancellationToken = default)
        {
            // The condition is checked before the first wait, so a true condition returns
            // immediately, and cancellation ends the loop without throwing.
            while (!cancellationToken.IsCancellationRequested && !condition())
            {
                await self.WaitOneFrame();
            }
        }

        /// <summary>
        /// Unlike the node overload, this throws TaskCanceledException on cancellation, including
        /// from Task.Delay when canceled mid-delay; with the default 100, the condition is checked
        /// about ten times a second.
        /// </summary>
        public static async Task WaitUntil(Func<bool> condition, int millisecondsFrequency = 100, CancellationToken cancellationToken = default)
        {
            while (!condition())
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }

                await Task.Delay(millisecondsFrequency, cancellationToken);
            }
        }
    }
}
