/*
 * Maps definition assets to scene backgrounds and tracks which background is on screen. A
 * definition looks up its background here and asks to show it. The controller then chooses between
 * show, hide and a transition from the current background, animated or instant, and records the
 * new background as current. At Start every listed background is hidden instantly, so none is
 * visible until a definition asks for it.
 */
using SerializableDictionaryLib;
using UnityEngine;

namespace GameplayBackgrounds
{
    public class BackgroundController : MonoBehaviour
    {
        [field: SerializeField] 
        public BackgroundDefinition CasualDayBackground { get; private set; }
        [field: SerializeField] 
        public BackgroundDefinition CasualDawnDuskBackground { get; private set; }
        [field: SerializeField] 
        public BackgroundDefinition CasualNightBackground { get; private set; }
        
        /// <summary>
        /// Backgrounds reached through plain definitions. GetSimpleBackground reads from this
        /// table.
        /// </summary>
        [SerializeField, KeyAndValueLabels("Definition", "Background")]
        private BackgroundsDictionary monoBehaviourBackgrounds;

        /// <summary>
        /// Parallax backgrounds, keyed by their own definition type. HideAllInstant covers these
        /// too.
        /// </summary>
        [SerializeField, KeyAndValueLabels("Definition", "Background")]
        private ParalaxBackgroundsDictionary paralaxBackgrounds;

        /// <summary>
        /// Null while nothing is on screen. Every show, hide and hide-all call updates it.
        /// </summary>
        private MonoBehaviourBackground currentBackground;
        
        private void Start()
        {
            HideAllInstant();
        }

        #region Get

        public MonoBehaviourBackground GetSimpleBackground(BackgroundDefinition backgroundDefinition)
        {
            return monoBehaviourBackgrounds[backgroundDefinition];
        }
        
        public ParalaxBackground GetParalaxBackground(ParalaxBackgroundDefinition paralaxBackgroundDefinition)
        {
            return paralaxBackgrounds[paralaxBackgroundDefinition];
        }

        #endregion

        #region Show

        public void ShowSimpleBackground(MonoBehaviourBackground backgroundToShow, BackgroundSwitchContext switchContext)
        {
            // The delegate is built only when a background is current, because binding a virtual
            // instance method to a null target throws. The null delegate is never invoked, since
            // ShowBackground calls it only when a background is current.
            ShowBackground(
                backgroundToShow,
                switchContext,
                currentBackground != null ? currentBackground.GoTo : null);
        }

        #endregion

        #region Show instant

        public void ShowSimpleBackgroundInstant(MonoBehaviourBackground backgroundToShow, BackgroundSwitchContext switchContext)
        {
            ShowBackgroundInstant(
                backgroundToShow,
                switchContext,
                currentBackground != null ? currentBackground.GoToInstant : null);
        }

        #endregion

        #region Hide

        public void HideCurrent(BackgroundSwitchContext switchContext)
        {
            // Lets the current background animate out. Clearing the field means the next show
            // starts from nothing.
            currentBackground?.Hide(switchContext);
            currentBackground = null;
        }

        #endregion

        #region Hide all instant

        public void HideAllInstant()
        {
            foreach (MonoBehaviourBackground background in monoBehaviourBackgrounds.Values)
            {
                // Passes a rightward direction. City and parallax backgrounds use it to decide
                // where their content is parked while hidden.
                background.HideInstant(new(Vector2.right));
            }
            foreach (ParalaxBackground background in paralaxBackgrounds.Values)
            {
                background.HideInstant(new(Vector2.right));
            }

            currentBackground = null;
        }

        #endregion

        private void ShowBackground<T>(
            T backgroundToShow, 
            BackgroundSwitchContext switchContext, 
            System.Action<T, BackgroundSwitchContext> goToMethod) 
                where T : MonoBehaviourBackground
        {
            // There are four cases. Nothing to something shows the new background. Something to
            // nothing hides the old one. Something to something lets the old one run the
            // transition through goToMethod. Nothing to nothing does nothing.
            if (currentBackground == null && backgroundToShow != null)
            {
                backgroundToShow.Show(switchContext);
            }
            else if (currentBackground != null && backgroundToShow == null)
            {
                currentBackground.Hide(switchContext);
            }
            else if (currentBackground != null && backgroundToShow != null)
            {
                goToMethod(backgroundToShow, switchContext);
            }
            
            // The requested background is recorded in every case, including null, so the next call
            // compares against it.
            currentBackground = backgroundToShow;
        }

        private void ShowBackgroundInstant<T>(
            T backgroundToShow, 
            BackgroundSwitchContext switchContext, 
            System.Action<T, BackgroundSwitchContext> goToMethod) 
                where T : MonoBehaviourBackground
        {
            // Uses the same four cases as ShowBackground, but with the instant show, hide and
            // transition.
            if (currentBackground == null && backgroundToShow != null)
            {
                backgroundToShow.ShowInstant(switchContext);
            }
            else if (currentBackground != null && backgroundToShow == null)
            {
                currentBackground.HideInstant(switchContext);
            }
            else if (currentBackground != null && backgroundToShow != null)
            {
                goToMethod(backgroundToShow, switchContext);
            }
            
            currentBackground = backgroundToShow;
        }

        /// <summary>
        /// Non-generic subclass marked serializable so Unity can store the dictionary field.
        /// </summary>
        [System.Serializable]
        private class BackgroundsDictionary : SerializableDictionary<BackgroundDefinition, MonoBehaviourBackground> {}

        [System.Serializable]
        private class ParalaxBackgroundsDictionary : SerializableDictionary<ParalaxBackgroundDefinition, ParalaxBackground> {}
    }
}
