/*
 * Shows the state of one crate slot by reading the crate record at m_slotIndex from the crate
 * manager and choosing an animator trigger from it. Update calls Refresh every half second.
 * Refresh sets the Empty, Ready, Unlocking, Locked or Unlockable trigger. The Locked and
 * Unlockable cases depend on whether the manager reports any crate unlocking. OnClick reads the
 * same record and either opens the crate or shows its info popup. Refresh uses the animator that
 * Awake caches, so Awake must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICrateSlot : MonoBehaviour
{
	[SerializeField] private CountdownTimer m_timer;
	[SerializeField] private GameObject m_topBar;
	[SerializeField] private GameObject m_hurryPrice;
	[SerializeField] private ZalnoviaTextPro m_hurryPriceLabel;
	[SerializeField] private ZalnoviaImage m_buttonImage;
	[SerializeField] private UICrateIcon m_crateIcon;
	[SerializeField] private ZalnoviaTextPro m_seriesName;
	[SerializeField] private ZalnoviaTextPro m_timeToUnlockLocked;
	[SerializeField] private ZalnoviaTextPro m_timeToUnlockUnlockable;
	
	public int m_slotIndex;
	private float m_updateTimer = 0;
	private ZalnoviaAnimatedUI m_animator;
	
	void Awake()
	{
		m_animator = GetComponent<ZalnoviaAnimatedUI>();
	}
	
	void Update()
	{
		if (!isActiveAndEnabled)
			return;
		
		m_updateTimer += Time.deltaTime;
		// Refresh runs at most twice a second, not every frame. Resetting to 0 drops any time left
		// over past 0.5.
		if (m_updateTimer >= 0.5f)
		{
			m_updateTimer = 0;
			Refresh();
		}
	}

	public void OnClick()
	{
		CrateRecord record = ZalnoviaSingleton<CrateManager>.Get.GetCrateRecordInSlot(m_slotIndex);
		if (record == null)
			return;
		
		EventRouter.Global.RouteEvent(MultiplayerEventCode.SelectCrateSlot);
		
		// An unlocked crate opens at once. Any other crate opens the info popup, which gets the
		// slot index rather than the record.
		if (record.Unlocked)
			ZalnoviaSingleton<CrateManager>.Get.OpenCrate(record);
		else
			ZalnoviaScreenManager.OpenPopup(PopupNames.CrateInfoPopup, new UICrateInfoPopup.Data(m_slotIndex));
	}
	
	public void Refresh()
	{
		CrateRecord record = ZalnoviaSingleton<CrateManager>.Get.GetCrateRecordInSlot(m_slotIndex);
		if (record == null)
		{
			// An empty slot only resets the icon and hides the series label. The timer and unlock
			// labels keep their last values.
			m_animator.SetTrigger("Empty");
			m_crateIcon.CrateType = Crate.Type.None;
			m_seriesName.enabled = false;
			return;
		}
		
		m_seriesName.enabled = true;
		m_timer.TargetDate = record.ExpiryDate;
		m_crateIcon.CrateType = record.Type;
		// For example, Series 3 gives "S3". A record with no Crate gives an empty label.
		m_seriesName.text = record.Crate != null ? "S" + record.Crate.Series : string.Empty;
		m_animator.SetBool("IsFTUECrate", record.IsFTUECrate);

		if (record.Unlocked)
		{
			m_animator.SetTrigger("Ready");
		}
		else if (record.IsUnlocking)
		{
			m_animator.SetTrigger("Unlocking");
			m_hurryPriceLabel.text = record.RushCost.ToString();
		}
		else if (ZalnoviaSingleton<CrateManager>.Get.NumUnlocking != 0)
		{
			// This crate is not unlocking but another one is, so the slot shows Locked and its
			// unlock time in the locked label.
			m_animator.SetTrigger("Locked");
			record.SetUnlockTime(m_timeToUnlockLocked);
		}
		else
		{
			// No crate is unlocking, so this one can be started.
			m_animator.SetTrigger("Unlockable");
			record.SetUnlockTime(m_timeToUnlockUnlockable);
		}
	}
}
