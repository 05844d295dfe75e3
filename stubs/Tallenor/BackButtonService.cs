// Replacement for the maker's scene/popup framework: the back key, handed to the newest listener first.
using System.Collections.Generic;

namespace TabTale
{
    public interface IBackButtonListener
    {
        /// <summary>Returns true when the press was handled.</summary>
        bool HandleBackButtonPress();
    }

    /// <summary>Hands the back key to the newest listener first, then on down until one handles it.</summary>
    public class BackButtonService
    {
        private readonly List<IBackButtonListener> listeners = new List<IBackButtonListener>();

        public void AddListener(IBackButtonListener listener)
        {
            if (!listeners.Contains(listener))
                listeners.Add(listener);
        }

        public void RemoveListener(IBackButtonListener listener)
        {
            listeners.Remove(listener);
        }

        public bool HandleBackButtonPress()
        {
            IBackButtonListener[] current = listeners.ToArray();
            for (int i = current.Length - 1; i >= 0; i--)
            {
                if (current[i].HandleBackButtonPress())
                    return true;
            }
            return false;
        }
    }
}
