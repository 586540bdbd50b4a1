/*
 * Activates the listed objects one at a time, logging each name first. Each object appears 4
 * seconds after the previous one, so the third activates at 12 seconds.
 */
using Oblerio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class StepByStepActivation : MonoBehaviour
    {

        public Text LogText;

        public GameObject[] Objects;

        IEnumerator Start()
        {
            foreach (var obj in Objects)
            {
                yield return new WaitForSeconds(2);
                LogText.text += obj.name + "\n";
                yield return new WaitForSeconds(2);
                obj.SetActive(true);
            }
        }
    }
}
