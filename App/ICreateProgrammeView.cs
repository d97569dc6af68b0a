/*
 * A popup that reads and writes the data used to create a programme.
 */
using UnityEngine;
using VALVIDEX.Controller;
using TMPro;
using UnityEngine.UI;
using Newtonsoft.Json;

public interface ICreateProgrammeView : IPopup {

   CreateProgrammeData Value { get; set; }
}
