/*
 * Exposes the structural model and the host window to callers through one partial class that
 * implements many API interfaces. Index-based accessors check 1-based indices against live counts
 * from StructuralModelAnalysisBridge, skip empty slots, and return objects built by the bridge's
 * Clone methods. Most setters call InvalidateAnalysisForEdit first, write fields through the
 * bridge, and finish with a single commit through StructuralModelMutationService. The list,
 * selection and data queries run their work through Invoke, so they execute on the main form's UI
 * thread. The version helpers parse dotted digit text and compare versions after filling missing
 * build and revision parts with zero.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.Properties;
using Strip = MIBEZO.Strip;

namespace MIBEZO;

public partial class AMSAPI : IAMSApi, IAMSModelingApi, IAMSSectionApi, IAMSSectionEditApi, IAMSFrameReleaseApi, IAMSShellQueryApi, IAMSGraphicsApi, IAMSResultsApi, IAMSAnalysisApi, IAMSResultsApi2, IAMSTagsApi, IAMSModelEditApi2, IAMSLoadsApi2, IAMSSectionApi2, IAMSLoadsApi3, IAMSModalApi, IAMSReportDataApi, IAMSSectionLibraryApi, IAMSSectionLibraryApi2241, IAMSSteelDesignApi, IAMSSteelDesignApi2, IAMSSteelDesignApi3, IAMSFrameNonlinearApi, IAMSCableApi, IAMSCableBatchApi, IAMSCableCheckApi, IAMSCableDefinitionApi, IAMSShellResultsApi, IAMSPointPickApi, IAMSSurveyPointApi, IAMSAddInDataApi, IAMSFoundationQueryApi, IAMSModelClearApi, IAMSLoadsApi, IAMSLoadQueryApi, IAMSFrameEditApi, IAMSReinforcementApi, IAMSArchitectureApi
{
	/// <summary>
	/// Dotted digit text. Passed through ParseApiVersionOrThrow, "2.29" would give Version 2.29,
	/// with build and revision dropped.
	/// </summary>
	public const string ApiVersion = "2.29";

	/// <summary>
	/// Set once by the constructor, which rejects null. Dialogs, docking, progress, logging and
	/// every UI-thread marshal go through this form.
	/// </summary>
	private readonly MainForm mainForm;

	private const int MaxBatchErrors = 50;

	private readonly object eventLock = new object();

	private EventHandler<LanguageChangedEventArgs> languageChanged;

	private AmsLanguage lastLanguage;

	private bool languageHooked;

	private EventHandler modelChanged;

	private EventHandler modelCleared;

	private bool storeHooked;

	private int updateDepth;

	private bool changePending;

	private bool changePosted;

	private const int MaxGroupsPerElement = 19;

	private const int GravityShellLoadDirection = 5;

	private const double LevelTolerance = 0.001;

	private const double GraphicDegenerateEps = 1e-09;

	private static int analysisRunning;

	private const int MaxComboDepth = 16;

	public const string RigidLinkModalRefusal = "rigid links: add a modal case in the UI first";

	private const int MaxModalModes = 200;

	private static ModalFileData modalCache;

	/// <summary>
	/// Declared volatile, so a write made on one thread is seen by reads on other threads without
	/// taking a lock.
	/// </summary>
	internal static volatile bool modalMassDiffers;

	private static string modalCacheKey;

	/// <summary>
	/// Standard gravity in m/s².
	/// </summary>
	private const double StandardGravity = 9.80665;

	private static string scopedCodeId;

	private const int ShellBase = 8;

	private const int ShellEvalN = 40;

	private const int FootingLegacyType = 4;

	/// <summary>
	/// Read from the bridge on each access rather than cached. It is the highest joint index, and
	/// slots below it may be empty, so it is not a count of live joints.
	/// </summary>
	public int JointCount => MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();

	public Form MainForm => mainForm;

	public AMSAPI(MainForm mainForm)
	{
		this.mainForm = mainForm ?? throw new ArgumentNullException("mainForm");
	}

	/// <summary>
	/// The array has count + 1 slots so that joint i sits at slot i. Slot 0 and every slot whose
	/// TryGetJoint fails stay null. For example, with three slots and joint 2 missing, the result
	/// is [null, j1, null, j3]. This runs on the caller's thread, not through Invoke.
	/// </summary>
	public MIBEZO.Classes.StructuralJoint[] GetJoints()
	{
		int jointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
		MIBEZO.Classes.StructuralJoint[] clonedJoints = new MIBEZO.Classes.StructuralJoint[jointCount + 1];
		for (int i = 1; i <= jointCount; i++)
		{
			if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetJoint(i, out var _))
			{
				clonedJoints[i] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.CloneStructuralJointForAnalysis(i);
			}
		}
		return clonedJoints;
	}

	/// <summary>
	/// Throws IndexOutOfRangeException when the index is outside 1..JointCount or names an empty
	/// slot.
	/// </summary>
	public MIBEZO.Classes.StructuralJoint GetJoint(int index)
	{
		EnsureJointIndex(index);
		return MIBEZO.Core.Model.StructuralModelAnalysisBridge.CloneStructuralJointForAnalysis(index);
	}

	/// <summary>
	/// Uses the same test as EnsureJointIndex but reports failure by returning false instead of
	/// throwing. The out value stays null on failure.
	/// </summary>
	public bool TryGetJoint(int index, out MIBEZO.Classes.StructuralJoint joint)
	{
		joint = null;
		if (index < 1 || index > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount() || !MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetJoint(index, out var _))
		{
			return false;
		}
		joint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.CloneStructuralJointForAnalysis(index);
		return true;
	}

	public (double X, double Y, double Z) GetJointCoordinates(int index)
	{
		EnsureJointIndex(index);
		return (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(index), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(index), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(index));
	}

	/// <summary>
	/// InvalidateAnalysisForEdit runs before the index check, so a call that throws on a bad index
	/// has still invalidated the analysis. All three coordinates are written before the one commit,
	/// so the commit sees the whole new position.
	/// </summary>
	public void SetJointCoordinates(int index, double x, double y, double z)
	{
		InvalidateAnalysisForEdit();
		EnsureJointIndex(index);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetX(index, x);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetY(index, y);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetZ(index, z);
		MIBEZO.Core.Model.StructuralModelMutationService.CommitJoint(index);
	}

	/// <summary>
	/// The six values are written through exactly as given, with no range check here. One commit
	/// follows the last write.
	/// </summary>
	public void SetJointRestraints(int index, int fixX, int fixY, int fixZ, int fixRx, int fixRy, int fixRz)
	{
		InvalidateAnalysisForEdit();
		EnsureJointIndex(index);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixX(index, fixX);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixY(index, fixY);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixZ(index, fixZ);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixRx(index, fixRx);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixRy(index, fixRy);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixRz(index, fixRz);
		MIBEZO.Core.Model.StructuralModelMutationService.CommitJoint(index);
	}

	/// <summary>
	/// Writes only the three force components for the given pattern. patternIndex is not validated
	/// here, and no moments are set.
	/// </summary>
	public void SetJointForce(int index, int patternIndex, double fx, double fy, double fz)
	{
		InvalidateAnalysisForEdit();
		EnsureJointIndex(index);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetPowerX(index, patternIndex, fx);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetPowerY(index, patternIndex, fy);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetPowerZ(index, patternIndex, fz);
		MIBEZO.Core.Model.StructuralModelMutationService.CommitJoint(index);
	}

	/// <summary>
	/// Commits without invalidating the analysis. It is for callers that have already written joint
	/// fields some other way.
	/// </summary>
	public void CommitJoint(int index)
	{
		EnsureJointIndex(index);
		MIBEZO.Core.Model.StructuralModelMutationService.CommitJoint(index);
	}

	/// <summary>
	/// Finds the index of the new frame by comparing the frame count before and after
	/// AmsDraw.addbeams. The fixed leading and trailing arguments are passed unchanged, and
	/// rotateAngel is forwarded as given.
	/// </summary>
	private int AddBeamCore(double firstX, double firstY, double firstZ, double secondX, double secondY, double secondZ, int section, double rotateAngel = 0.0)
	{
		int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
		AmsDraw.addbeams(1, 0, firstX, firstY, firstZ, secondX, secondY, secondZ, section, rotateAngel, 0);
		int frameCount2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
		// When the frame count grows, the new count is the new frame's index. When addbeams adds
		// nothing, for example when it merges with an existing frame, 0 is returned, which is
		// never a valid 1-based frame index.
		return (frameCount2 <= frameCount) ? 0 : frameCount2;
	}

	/// <summary>
	/// Has the same value as the default tolerance of AddJoint and FindJoint.
	/// </summary>
	private const double DefaultJointTolerance = 0.01;

	public int FrameCount => MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();

	/// <summary>
	/// Follows the same layout as GetJoints: slot i holds frame i, and slot 0 and empty slots are
	/// null. It runs on the caller's thread.
	/// </summary>
	public MIBEZO.Classes.StructuralFrameElement[] GetFrames()
	{
		int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
		MIBEZO.Classes.StructuralFrameElement[] clonedFrames = new MIBEZO.Classes.StructuralFrameElement[frameCount + 1];
		for (int i = 1; i <= frameCount; i++)
		{
			if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetFrame(i, out var _))
			{
				clonedFrames[i] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.CloneStructuralFrameForAnalysis(i);
			}
		}
		return clonedFrames;
	}

	public MIBEZO.Classes.StructuralFrameElement GetFrame(int index)
	{
		EnsureFrameIndex(index);
		return MIBEZO.Core.Model.StructuralModelAnalysisBridge.CloneStructuralFrameForAnalysis(index);
	}

	public bool TryGetFrame(int index, out MIBEZO.Classes.StructuralFrameElement frame)
	{
		frame = null;
		if (index < 1 || index > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() || !MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetFrame(index, out var _))
		{
			return false;
		}
		frame = MIBEZO.Core.Model.StructuralModelAnalysisBridge.CloneStructuralFrameForAnalysis(index);
		return true;
	}

	/// <summary>
	/// sectionIndex is not checked against SectionCount here; only the frame index is checked.
	/// </summary>
	public void SetFrameSection(int index, int sectionIndex)
	{
		InvalidateAnalysisForEdit();
		EnsureFrameIndex(index);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSection(index, sectionIndex);
		MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(index);
	}

	/// <summary>
	/// Unlike the other frame setters, this neither invalidates the analysis nor commits the frame.
	/// </summary>
	public void SetFrameSelected(int index, int selected)
	{
		EnsureFrameIndex(index);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSelected(index, selected);
	}

	/// <summary>
	/// The joint indices are stored as given, without checking that those joints exist, and then
	/// the frame is committed once.
	/// </summary>
	public void SetFrameJoints(int index, int firstJoint, int secondJoint)
	{
		InvalidateAnalysisForEdit();
		EnsureFrameIndex(index);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(index, firstJoint);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(index, secondJoint);
		MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(index);
	}

	public void CommitFrame(int index)
	{
		EnsureFrameIndex(index);
		MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(index);
	}

	public int ShellCount => MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();

	/// <summary>
	/// Slot i holds shell i, and slot 0 and empty slots are null, as with joints and frames.
	/// </summary>
	public MIBEZO.Classes.StructuralShellElement[] GetShells()
	{
		int shellCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
		MIBEZO.Classes.StructuralShellElement[] clonedShells = new MIBEZO.Classes.StructuralShellElement[shellCount + 1];
		for (int i = 1; i <= shellCount; i++)
		{
			if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetShell(i, out var _))
			{
				clonedShells[i] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.CloneStructuralShellForAnalysis(i);
			}
		}
		return clonedShells;
	}

	public MIBEZO.Classes.StructuralShellElement GetShell(int index)
	{
		EnsureShellIndex(index);
		return MIBEZO.Core.Model.StructuralModelAnalysisBridge.CloneStructuralShellForAnalysis(index);
	}

	public bool TryGetShell(int index, out MIBEZO.Classes.StructuralShellElement shell)
	{
		shell = null;
		if (index < 1 || index > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount() || !MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetShell(index, out var _))
		{
			return false;
		}
		shell = MIBEZO.Core.Model.StructuralModelAnalysisBridge.CloneStructuralShellForAnalysis(index);
		return true;
	}

	/// <summary>
	/// Like SetFrameSelected, this skips both invalidation and commit.
	/// </summary>
	public void SetShellSelected(int index, int selected)
	{
		EnsureShellIndex(index);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSelected(index, selected);
	}

	public void SetShellSection(int index, int sectionIndex)
	{
		InvalidateAnalysisForEdit();
		EnsureShellIndex(index);
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(index, sectionIndex);
		MIBEZO.Core.Model.StructuralModelMutationService.CommitShell(index);
	}

	public void CommitShell(int index)
	{
		EnsureShellIndex(index);
		MIBEZO.Core.Model.StructuralModelMutationService.CommitShell(index);
	}

	public int SectionCount => MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSectionCount();

	/// <summary>
	/// Wraps TryGetSection and turns any failure, whether out of range, missing or null, into
	/// IndexOutOfRangeException.
	/// </summary>
	public SectionData GetSection(int sectionIndex)
	{
		if (!TryGetSection(sectionIndex, out var data))
		{
			throw new IndexOutOfRangeException($"Section {sectionIndex} does not exist.");
		}
		return data;
	}

	/// <summary>
	/// A section counts as missing when its index is outside 1..SectionCount or when the store
	/// returns false or a null entry. On success the store's fields are mapped onto SectionData,
	/// with I22 becoming I2 and I33 becoming I3.
	/// </summary>
	public bool TryGetSection(int sectionIndex, out SectionData data)
	{
		data = default(SectionData);
		if (sectionIndex < 1 || sectionIndex > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSectionCount())
		{
			return false;
		}
		if (!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(sectionIndex, out var section) || section == null)
		{
			return false;
		}
		data = new SectionData
		{
			Area = section.A,
			I2 = section.I22,
			I3 = section.I33,
			J = section.J,
			ModifiersArea = section.Modifiers.Area,
			ModifiersI2 = section.Modifiers.I2,
			ModifiersI3 = section.Modifiers.I3,
			ModifiersTorsional = section.Modifiers.Torsional,
			ModifiersMass = section.Modifiers.Mass,
			ModifiersWeight = section.Modifiers.Weight,
			D = section.D,
			BF = section.BF,
			TF = section.TF,
			TW = section.TW,
			Material = section.Material
		};
		return true;
	}

	/// <summary>
	/// Resets the geometry first, then empties the stores that depend on it, then resets the legacy
	/// counters. The order matters because the definition counters are read from the model after
	/// the reset.
	/// </summary>
	private void CleanModelCore()
	{
		MIBEZO.Core.Model.StructuralModelStore.Instance.ResetGeometryForTempOpen();
		// Cables (tags on joints), links and openings stand on that geometry and go with it.
		ElementTagStore.Clear();
		LinkElementStoreAccess.Clear();
		SlabOpeningStore.Clear();
		WallOpeningStore.Clear();
		// Element counters go to zero, so the next joint, frame, shell and the other numbered
		// elements start again from index 1.
		Joint.Number = 0;
		Frame.Number = 0;
		MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellCount(0);
		ShellArch.Number = 0;
		Jaez.Number = 0;
		Aamood.Number = 0;
		Strip.Number = 0;
		// Definition counters are set from the store's collections after the reset, so they match
		// the sections, materials, load patterns, cases and combinations that remain in the model.
		Section.Number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.Sections.Count;
		Material.Number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.Materials.Count;
		Loads.Number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.LoadPatterns.Count;
		LoadsCase.Number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.LoadCases.Count;
		LoadsCombination.Number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.LoadCombinations.Count;
	}

	/// <summary>
	/// Returns the same model instance the store holds, not a snapshot, and does not go through
	/// Invoke.
	/// </summary>
	public MIBEZO.Classes.StructuralModel GetStructuralModel()
	{
		return MIBEZO.Core.Model.StructuralModelStore.Instance.Model;
	}

	public void SyncStructuralModelToLegacy()
	{
		MIBEZO.Core.Model.StructuralModelCoordinator.EnsureLegacySyncedFromStore();
	}

	public void ImportLegacyIntoStructuralModel()
	{
		MIBEZO.Core.Model.StructuralModelCoordinator.ImportLegacyIntoStore();
	}

	public void RefreshView()
	{
		mainForm.RefreshView();
	}

	/// <summary>
	/// Calls MessageBox directly on the caller's thread rather than through Invoke.
	/// </summary>
	public void ShowMessage(string message, string title = "AMS", MessageBoxIcon icon = MessageBoxIcon.Asterisk)
	{
		MessageBox.Show(message, title, MessageBoxButtons.OK, icon);
	}

	public bool ShowConfirm(string message, string title = "Confirm")
	{
		return MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
	}

	public void BeginProgress(string status)
	{
		mainForm.BeginProgress(status);
	}

	public void UpdateProgress(int percent, string status)
	{
		mainForm.UpdateProgress(percent, status);
	}

	public void EndProgress()
	{
		mainForm.EndProgress();
	}

	public void Log(string message, LogLevel level = LogLevel.Info)
	{
		mainForm.Log(message, level);
	}

	/// <summary>
	/// Shows the form modally, owned by the main form, and blocks until it closes.
	/// </summary>
	public DialogResult ShowDialog(Form form)
	{
		return form.ShowDialog(mainForm);
	}

	/// <summary>
	/// A null form is ignored. Without a main form, a warning is logged and the form is shown as a
	/// plain window instead of being docked.
	/// </summary>
	public void ShowDock(Form form)
	{
		if (form == null)
		{
			return;
		}
		if (mainForm == null)
		{
			Log("ShowDock: main form is not available.", LogLevel.Warning);
			form.Show();
		}
		else
		{
			mainForm.ShowDockForm(form);
		}
	}

	/// <summary>
	/// Because || short-circuits, the bridge's TryGetJoint is only reached for indices inside
	/// 1..JointCount. The check also rejects empty slots inside that range.
	/// </summary>
	private static void EnsureJointIndex(int index)
	{
		if (index < 1 || index > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount() || !MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetJoint(index, out var _))
		{
			throw new IndexOutOfRangeException($"Joint {index} does not exist.");
		}
	}

	private static void EnsureFrameIndex(int index)
	{
		if (index < 1 || index > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() || !MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetFrame(index, out var _))
		{
			throw new IndexOutOfRangeException($"Frame {index} does not exist.");
		}
	}

	private static void EnsureShellIndex(int index)
	{
		if (index < 1 || index > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount() || !MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetShell(index, out var _))
		{
			throw new IndexOutOfRangeException($"Shell {index} does not exist.");
		}
	}

	public static Version TryParseApiVersion(string text)
	{
		if (string.IsNullOrWhiteSpace(text))
		{
			return null;
		}
		string[] versionParts = text.Trim().Split('.');
		if (versionParts.Length < 2 || versionParts.Length > 4)
		{
			return null;
		}
		int[] partValues = new int[versionParts.Length];
		for (int i = 0; i < versionParts.Length; i++)
		{
			if (versionParts[i].Length == 0 || versionParts[i].Length > 9)
			{
				return null;
			}
			string partText = versionParts[i];
			foreach (char c in partText)
			{
				if (c < '0' || c > '9')
				{
					return null;
				}
			}
			partValues[i] = int.Parse(versionParts[i], global::System.Globalization.NumberStyles.None, global::System.Globalization.CultureInfo.InvariantCulture);
		}
		return new Version(partValues[0], partValues[1], (versionParts.Length > 2) ? partValues[2] : 0, (versionParts.Length > 3) ? partValues[3] : 0);
	}

	private static Version ParseApiVersionOrThrow(string text)
	{
		Version version = TryParseApiVersion(text);
		if (version == null)
		{
			throw new InvalidOperationException("AMSAPI.ApiVersion '" + text + "' is not a valid version.");
		}
		// Version(major, minor) leaves Build and Revision at -1, which is why
		// IsApiVersionSupported fills those parts with 0 before comparing.
		return new Version(version.Major, version.Minor);
	}

	public static bool IsApiVersionSupported(Version required)
	{
		if (required == null)
		{
			return true;
		}
		Version version = new Version(CurrentApiVersion.Major, CurrentApiVersion.Minor, Math.Max(CurrentApiVersion.Build, 0), Math.Max(CurrentApiVersion.Revision, 0));
		Version version2 = new Version(required.Major, required.Minor, Math.Max(required.Build, 0), Math.Max(required.Revision, 0));
		return version2 <= version;
	}

	public Version ApiVersionInfo => CurrentApiVersion;

	/// <summary>
	/// True when the form has no window handle yet, since nothing can be marshalled to it then, or
	/// when the caller is already on the form's thread.
	/// </summary>
	public bool IsUiThread => !mainForm.IsHandleCreated || !mainForm.InvokeRequired;

	/// <summary>
	/// Runs the function inline on the UI thread. Otherwise Control.Invoke blocks until the UI
	/// thread has run it and returns the result as object, which is cast back to T. An exception
	/// thrown by func reaches this caller in both cases.
	/// </summary>
	public T Invoke<T>(Func<T> func)
	{
		if (func == null)
		{
			throw new ArgumentNullException("func");
		}
		if (IsUiThread)
		{
			return func();
		}
		return (T)mainForm.Invoke(func);
	}

	public void Invoke(Action action)
	{
		if (action == null)
		{
			throw new ArgumentNullException("action");
		}
		if (IsUiThread)
		{
			action();
			return;
		}
		mainForm.Invoke(action);
	}

	/// <summary>
	/// Exceptions are caught into the task instead of thrown. On the UI thread the work runs at
	/// once and the task is already complete on return. On another thread BeginInvoke queues the
	/// work and returns without waiting, so the result arrives later through the task.
	/// </summary>
	public Task<T> InvokeAsync<T>(Func<T> func)
	{
		if (func == null)
		{
			throw new ArgumentNullException("func");
		}
		TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
		Action action = delegate
		{
			try
			{
				tcs.SetResult(func());
			}
			catch (Exception exception)
			{
				tcs.SetException(exception);
			}
		};
		if (IsUiThread)
		{
			action();
		}
		else
		{
			mainForm.BeginInvoke(action);
		}
		return tcs.Task;
	}

	/// <summary>
	/// Adapts an action to the Func&lt;T&gt; overload by returning a null object. The resulting
	/// Task&lt;object&gt; is returned as a plain Task.
	/// </summary>
	public Task InvokeAsync(Action action)
	{
		if (action == null)
		{
			throw new ArgumentNullException("action");
		}
		return InvokeAsync(delegate
		{
			action();
			return (object)null;
		});
	}

	/// <summary>
	/// The result goes through a captured local because C# lambdas cannot capture out parameters.
	/// The existence check and the build run in a single UI-thread call, so both see the same model
	/// state.
	/// </summary>
	public bool TryGetJointData(int index, out JointData data)
	{
		JointData resultData = null;
		bool result = Invoke(delegate
		{
			if (!JointExists(index))
			{
				return false;
			}
			resultData = BuildJointData(index);
			return true;
		});
		data = resultData;
		return result;
	}

	public bool TryGetFrameData(int index, out FrameData data)
	{
		FrameData resultData = null;
		bool result = Invoke(delegate
		{
			if (!FrameExists(index))
			{
				return false;
			}
			resultData = BuildFrameData(index);
			return true;
		});
		data = resultData;
		return result;
	}

	/// <summary>
	/// Only existing joints are added, so when slots are empty a joint's position in the list does
	/// not match its index, unlike the arrays from GetJoints.
	/// </summary>
	public IReadOnlyList<JointData> GetJointList()
	{
		return Invoke<IReadOnlyList<JointData>>(delegate
		{
			int jointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
			List<JointData> jointDataList = new List<JointData>(jointCount);
			for (int i = 1; i <= jointCount; i++)
			{
				if (JointExists(i))
				{
					jointDataList.Add(BuildJointData(i));
				}
			}
			return jointDataList;
		});
	}

	public IReadOnlyList<FrameData> GetFrameList()
	{
		return Invoke<IReadOnlyList<FrameData>>(delegate
		{
			int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
			List<FrameData> frameDataList = new List<FrameData>(frameCount);
			for (int i = 1; i <= frameCount; i++)
			{
				if (FrameExists(i))
				{
					frameDataList.Add(BuildFrameData(i));
				}
			}
			return frameDataList;
		});
	}

	/// <summary>
	/// Index records the store position because skipped entries break any positional mapping. A
	/// null name becomes an empty string.
	/// </summary>
	public IReadOnlyList<SectionInfo> GetSectionList()
	{
		return Invoke<IReadOnlyList<SectionInfo>>(delegate
		{
			int sectionCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSectionCount();
			List<SectionInfo> sectionInfos = new List<SectionInfo>(sectionCount);
			for (int i = 1; i <= sectionCount; i++)
			{
				if (!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var section) || section == null)
				{
					continue;
				}
				sectionInfos.Add(new SectionInfo
				{
					Index = i,
					Name = (section.Name ?? string.Empty),
					MaterialIndex = section.MaterialIndex,
					Area = section.Area,
					I22 = section.MomentOfInertia22,
					I33 = section.MomentOfInertia33,
					TorsionalConstant = section.TorsionalConstant
				});
			}
			return sectionInfos;
		});
	}

	/// <summary>
	/// Uses the same test as TryGetSection, but runs it on the UI thread and builds no data.
	/// </summary>
	public bool SectionExists(int sectionIndex)
	{
		return Invoke(() => sectionIndex >= 1 && sectionIndex <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSectionCount() && MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(sectionIndex, out var section) && section != null);
	}

	/// <summary>
	/// Entries that are null or have an empty name are skipped. Index comes from each pattern
	/// itself, not from its position in the collection.
	/// </summary>
	public IReadOnlyList<LoadPatternInfo> GetLoadPatterns()
	{
		return Invoke<IReadOnlyList<LoadPatternInfo>>(delegate
		{
			List<LoadPatternInfo> patternInfos = new List<LoadPatternInfo>();
			foreach (MIBEZO.Classes.StructuralLoadPattern loadPattern in MIBEZO.Core.Model.StructuralModelStore.Instance.Model.LoadPatterns)
			{
				if (loadPattern != null && !string.IsNullOrEmpty(loadPattern.Name))
				{
					patternInfos.Add(new LoadPatternInfo
					{
						Index = loadPattern.Index,
						Name = loadPattern.Name,
						Type = loadPattern.Type,
						SelfWeight = loadPattern.SelfWeight
					});
				}
			}
			return patternInfos;
		});
	}

	public IReadOnlyList<string> GetGroupNames()
	{
		return Invoke<IReadOnlyList<string>>(delegate
		{
			List<string> groupNames = new List<string>();
			foreach (MIBEZO.Classes.StructuralGroup group in MIBEZO.Core.Model.StructuralModelStore.Instance.Model.Groups)
			{
				if (group != null && !string.IsNullOrEmpty(group.Name))
				{
					groupNames.Add(group.Name);
				}
			}
			return groupNames;
		});
	}

	/// <summary>
	/// IsEmpty stays true when no joint exists. The first existing joint sets both min and max, and
	/// later joints widen them. For joints (0,0,0) and (5,-2,3), min is (0,-2,0) and max is
	/// (5,0,3).
	/// </summary>
	public BoundingBox3D GetBoundingBox()
	{
		return Invoke(delegate
		{
			BoundingBox3D result = new BoundingBox3D
			{
				IsEmpty = true
			};
			int jointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
			for (int i = 1; i <= jointCount; i++)
			{
				if (JointExists(i))
				{
					double jointX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(i);
					double jointY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(i);
					double jointZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(i);
					if (result.IsEmpty)
					{
						result.MaxX = (result.MinX = jointX);
						result.MaxY = (result.MinY = jointY);
						result.MaxZ = (result.MinZ = jointZ);
						result.IsEmpty = false;
					}
					else
					{
						if (jointX < result.MinX)
						{
							result.MinX = jointX;
						}
						if (jointX > result.MaxX)
						{
							result.MaxX = jointX;
						}
						if (jointY < result.MinY)
						{
							result.MinY = jointY;
						}
						if (jointY > result.MaxY)
						{
							result.MaxY = jointY;
						}
						if (jointZ < result.MinZ)
						{
							result.MinZ = jointZ;
						}
						if (jointZ > result.MaxZ)
						{
							result.MaxZ = jointZ;
						}
					}
				}
			}
			return result;
		});
	}

	public int FindJoint(double x, double y, double z, double tolerance = 0.01)
	{
		return Invoke(() => MIBEZO.Core.Model.StructuralModelMutationService.FindJointIndex(x, y, z, tolerance));
	}

	public IReadOnlyList<int> GetSelectedJoints()
	{
		return Invoke<IReadOnlyList<int>>(delegate
		{
			List<int> selectedJointIndices = new List<int>();
			int jointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
			for (int i = 1; i <= jointCount; i++)
			{
				// Only a selected flag of exactly 1 counts; any other value is treated as not
				// selected.
				if (JointExists(i) && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSelected(i) == 1)
				{
					selectedJointIndices.Add(i);
				}
			}
			return selectedJointIndices;
		});
	}

	public IReadOnlyList<int> GetSelectedFrames()
	{
		return Invoke<IReadOnlyList<int>>(delegate
		{
			List<int> selectedFrameIndices = new List<int>();
			int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
			for (int i = 1; i <= frameCount; i++)
			{
				if (FrameExists(i) && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(i) == 1)
				{
					selectedFrameIndices.Add(i);
				}
			}
			return selectedFrameIndices;
		});
	}

	/// <summary>
	/// Clears the joint and frame selection first, so the result replaces the old selection rather
	/// than adding to it. Indices that do not exist are skipped silently, repeats are harmless, and
	/// a null sequence leaves that kind unselected.
	/// </summary>
	public void SetSelection(IEnumerable<int> joints, IEnumerable<int> frames)
	{
		Invoke(delegate
		{
			ClearSelectionCore();
			if (joints != null)
			{
				foreach (int joint in joints)
				{
					if (JointExists(joint))
					{
						MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetSelected(joint, 1);
					}
				}
			}
			if (frames != null)
			{
				foreach (int frame in frames)
				{
					if (FrameExists(frame))
					{
						MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSelected(frame, 1);
					}
				}
			}
		});
	}

	public void ClearSelection()
	{
		Invoke(delegate
		{
			ClearSelectionCore();
		});
	}

	/// <summary>
	/// Clears joints and frames only; shell selection is left as it is. It has no marshalling of
	/// its own, so it relies on its callers running it on the UI thread.
	/// </summary>
	private static void ClearSelectionCore()
	{
		int jointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
		for (int i = 1; i <= jointCount; i++)
		{
			if (JointExists(i))
			{
				MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetSelected(i, 0);
			}
		}
		int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
		for (int j = 1; j <= frameCount; j++)
		{
			if (FrameExists(j))
			{
				MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSelected(j, 0);
			}
		}
	}

	/// <summary>
	/// InvalidateAnalysisForEdit runs before any validation, so a call rejected for bad input has
	/// still invalidated the analysis. The argument checks run on the caller's thread, and only
	/// AddJointCore is marshalled to the UI thread.
	/// </summary>
	public int AddJoint(double x, double y, double z, double tolerance = 0.01, bool applyStoryRestraints = true)
	{
		InvalidateAnalysisForEdit();
		RequireFinite(x, "x");
		RequireFinite(y, "y");
		RequireFinite(z, "z");
		// NaN needs its own test because NaN < 0.0 is false. A tolerance of zero is accepted.
		if (double.IsNaN(tolerance) || tolerance < 0.0)
		{
			throw new ArgumentOutOfRangeException("tolerance", "Tolerance must be >= 0.");
		}
		return Invoke(() => AddJointCore(x, y, z, tolerance, applyStoryRestraints));
	}
}
