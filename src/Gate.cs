using UnityEngine;

namespace PlacementPlus
{
    internal static class Gate
    {
        // True only during active, alive play while not using a computer.
        internal static bool InPlay()
        {
            // Any exception counts as not in play, so hotkeys stay off when state cannot be read.
            try
            {
                SessionData ses = SessionData.Instance;
                if (ses == null || !ses.play) return false;
                Player p = Player.Instance;
                if (p == null || p.isDead) return false;
                // An active computer interaction means input belongs to that screen.
                if (p.computerInteractable != null) return false;
                return true;
            }
            catch { return false; }
        }

        // True while a text input / popup window is open (never run mod hotkeys over those).
        internal static bool TextOrPopupActive()
        {
            // Fails closed: an exception reports a popup as open, so hotkeys are held back rather
            // than firing over text entry.
            try
            {
                InterfaceController ifc = InterfaceController.Instance;
                if (ifc != null && ifc.playerTextInputActive) return true;
                PopupMessageController pop = PopupMessageController.Instance;
                if (pop != null && pop.active) return true;
                return false;
            }
            catch { return true; }
        }

        // True while vanilla's own decorating / furniture-placement mode is open.
        internal static bool VanillaDecorActive()
        {
            // Fails open here: an exception reports decorating mode as closed.
            try
            {
                SessionData ses = SessionData.Instance;
                if (ses != null && ses.isDecorEdit) return true;
                PlayerApartmentController pac = PlayerApartmentController.Instance;
                // Either flag alone counts as vanilla placement being open.
                if (pac != null && (pac.furniturePlacementMode || pac.decoratingMode)) return true;
                return false;
            }
            catch { return false; }
        }
    }
}
