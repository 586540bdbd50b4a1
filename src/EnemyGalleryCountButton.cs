/*
 * Count buttons in the enemy gallery. Shooting one while the spawner is enabled sets the spawner's
 * count to the button's value and recolours every count button, marking it active if its value
 * matches. The default button sets the starting count in Start.
 */
namespace Oblerio
{
    public class EnemyGalleryCountButton : EnemyGalleryButton
    {
        public int Count;

        private EnemyGalleryCountButton[] buttons;

        protected override void Start()
        {
            base.Start();

            buttons = FindObjectsOfType<EnemyGalleryCountButton>();

            if (IsDefault)
                Spawner.Count = Count;

            OnCountChange();
        }

        void OnCountChange()
        {
            if (Count == Spawner.Count)
                Background.color = Spawner.ActiveColor;
            else
                Background.color = Spawner.InactiveColor;
        }

        protected override void OnClick()
        {
            if (Spawner.IsEnabled)
            {
                Spawner.Count = Count;

                foreach (var button in buttons)
                    button.OnCountChange();
            }
        }
    }
}
