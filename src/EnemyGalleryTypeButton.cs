/*
 * Selects which enemy type the gallery spawner uses, and each type button colors itself active
 * when its EnemyType matches Spawner.Type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio {
  public class EnemyGalleryTypeButton : EnemyGalleryButton {
    public string EnemyType;
    EnemyGalleryTypeButton[] buttons;

    protected override void Start() {
      base.Start();
      // Every type button in the scene is gathered here, so a click can repaint the whole set.
      buttons = FindObjectsOfType<EnemyGalleryTypeButton>();
      if (IsDefault) {
        Spawner.Type = EnemyType;
      }
      OnTypeChange();
    }
    
    void OnTypeChange() {
      if (EnemyType == Spawner.Type) {
        Background.color = Spawner.ActiveColor;
      } else {
        Background.color = Spawner.InactiveColor;
      }
    }

    protected override void OnClick() {
      // Type changes are refused while a round is running.
      if (Spawner.IsEnabled) {
        Spawner.Type = EnemyType;
        foreach (var button in buttons) {
          button.OnTypeChange();
        }
      }
    }
  } // EnemyGalleryTypeButton
} // Oblerio
