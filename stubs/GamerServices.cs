// Stands in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (Xbox Guide, signed-in gamers, marketplace).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public enum MessageBoxIcon
    {
        None
    }

    public class GuideAlreadyVisibleException : Exception
    {
        public GuideAlreadyVisibleException() { }
    }

    public static class Guide
    {
        // As XNA's: whether the game runs as a trial. The game is not bought, so it starts true; only a test sets it.
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        // There is no Guide overlay, so it is never visible and its dialogs finish at once.
        public static bool IsVisible
        {
            get { return false; }
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton,
            MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return CompletedResult.Finish(null, callback, state);
        }

        // No button was chosen.
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return null;
        }

        // There is no marketplace: nothing is bought.
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } =
            new SignedInGamerCollection(new List<SignedInGamer> { new SignedInGamer(PlayerIndex.One) });
    }

    // One local profile, signed in on the first pad (the keyboard's index too), that may purchase.
    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges { AllowPurchaseContent = true };
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public GamerPrivileges Privileges { get; private set; }
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers) : base(gamers) { }

        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                    if (gamer.PlayerIndex == index)
                        return gamer;
                return null;
            }
        }
    }

    // An asynchronous call that has already finished, as the stand-ins never wait for a player.
    internal class CompletedResult : IAsyncResult
    {
        public object Value;

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        public static CompletedResult Finish(object value, AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult { Value = value, AsyncState = state };
            if (callback != null)
                callback(result);
            return result;
        }
    }
}
