// Stands in for Shift UI's modal window (Michsky.UI.Shift.ModalWindowManager).
using System;
using UnityEngine;

namespace Michsky.UI.Shift
{
    /// <summary>
    /// A modal window with a title and a description; opening it shows both on the headless screen.
    /// </summary>
    public class ModalWindowManager : MonoBehaviour
    {
        public string titleText = "Title";
        public string descriptionText = "Description";
        public bool isOn;

        /// <summary>
        /// Opens the window.
        /// </summary>
        public void ModalWindowIn()
        {
            isOn = true;
            Console.WriteLine(name + ": " + titleText + " - " + descriptionText);
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        public void ModalWindowOut()
        {
            isOn = false;
        }
    }
}
