using Binding;
using Binding.Base;
using UnityEngine;

// The XDS judging panel of the race HUD, with the XDS judge of the run (DriftControllerXDS): it is armed for a
// run (PrepareForStart), judges it, and shows the score and the sector; a run is discarded, or its result held
// once it is over.
public class UIXDSInfoContext : BaseBindingBehaviourTarget
{
	public static UIXDSInfoContext instance { get; private set; }

	private readonly StringProperty m_scores = new StringProperty("0");
	private readonly IntProperty m_sector = new IntProperty(0);
	private readonly IntProperty m_sectorsCount = new IntProperty(0);
	private readonly BoolProperty m_judging = new BoolProperty(false);

	private DriftControllerXDS m_controller;
	private BaseState m_initializedFor;
	private bool m_active;

	public DriftControllerXDS controller
	{
		get
		{
			if (m_controller == null)
			{
				m_controller = GetComponent<DriftControllerXDS>() ?? gameObject.AddComponent<DriftControllerXDS>();
			}
			return m_controller;
		}
	}

	// a run is being judged
	public bool activeXDS => m_active && m_controller != null;

	public float scores => m_controller != null ? m_controller.score : 0f;

	private void Awake()
	{
		instance = this;
	}

	protected override void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
		base.OnDestroy();
	}

	// arms the judge for the run starting after the countdown
	public void PrepareForStart(float countdownTime)
	{
		BaseState race = States.mainCurrent;
		if (m_initializedFor != race)
		{
			m_initializedFor = race;
			controller.Init();
		}
		controller.PrepareForStart(countdownTime);
		m_active = true;
		m_judging.value = true;
	}

	public void SetupTandemLead(RaceCar leadCar)
	{
		controller.SetupTandemLead(leadCar);
	}

	public void DiscardRace(bool discardScore = true)
	{
		if (m_controller != null)
		{
			m_controller.DiscardRace(discardScore);
		}
		m_active = false;
		m_judging.value = false;
		Refresh();
	}

	// the run is over: the score stays as it is
	public void HoldResult()
	{
		if (m_controller != null)
		{
			m_controller.FinishRace();
		}
		m_active = false;
		m_judging.value = false;
		Refresh();
	}

	private void Update()
	{
		Refresh();
	}

	private void Refresh()
	{
		if (m_controller == null)
		{
			return;
		}
		m_scores.value = DriftControllerXDS.ConvertScoresToResultString(m_controller.score);
		m_sector.value = Mathf.Max(0, m_controller.output.drift_cur_sector);
		m_sectorsCount.value = m_controller.output.num_drift_sectors;
	}
}
