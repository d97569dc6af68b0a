/*
 * Shows the user license's product code and, when relevant, a line with the days remaining, and
 * hides both when no license is set. Awake registers for license changes and runs the handler once
 * right away, so the view starts in sync.
 */
using UnityEngine;

public class LicenseView : MonoBehaviour
{
	private const int expiryWarningDays = 31;

	[Inject] public readonly ILicensing Licensing;

	[field: SerializeField] public GameObject LicenseContent { get; private set; }
	[field: SerializeField] public GameObject ExpiryContent { get; private set; }
	[field: SerializeField] public TBInputLabel LicenseFieldLabel { get; private set; }
	[field: SerializeField] public TBInputLabel ExpiryFieldLabel { get; private set; }

	private void Awake()
	{
		Licensing.UserLicense.InvokeAndRegisterOnValueChanged(OnUserLicenseChanged);
	}

	private void OnDestroy()
	{
		Licensing.UserLicense.OnValueChanged -= OnUserLicenseChanged;
	}

	private void OnUserLicenseChanged()
	{
		var license = Licensing.UserLicense.Value;
		if (license == null)
		{
			LicenseContent.SetActive(false);
			ExpiryContent.SetActive(false);
			return;
		}
		
		LicenseContent.SetActive(true);
		LicenseFieldLabel.text = license.ProductCode;
		ExpiryContent.SetActive(TrySetExpiryDate(license));
	}

	/// <summary>
	/// A trial always shows its remaining days. A paid license shows a line only within 31 days of
	/// expiry: at 31 days it reads "License expires in 31 days.", and at 32 the expiry content is
	/// hidden. The word "day" is singular only for exactly 1, so 0 reads "0 days".
	/// </summary>
	private bool TrySetExpiryDate(UserLicense license)
	{
		if (license.LicenseExpiry == null) return false;
		var daysRemaining = license.LicenseExpiry.DaysRemaining;
		if (license.LicenseExpiry.IsTrial)
		{
			ExpiryFieldLabel.text = $"You have {daysRemaining} day{(daysRemaining == 1 ? "" : "s")} remaining on your trial.";
		}
		else if (daysRemaining <= expiryWarningDays)
		{
			ExpiryFieldLabel.text = $"License expires in {daysRemaining} day{(daysRemaining == 1 ? "" : "s")}.";
		}
		else
		{
			return false;
		}

		return true;
	}
}
