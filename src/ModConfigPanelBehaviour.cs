/*
 * Draws an IMGUI window, toggled with F11, that lists each registered mod section as a tab plus a
 * council tab, and edits the selected section's options. Update checks every frame that a running
 * session is in the pregame state, and closes the window when it is not or when
 * ModConfigPanel.Replaced is set. Opening and closing request and release the cursor through
 * CursorControl. On the host, edits call the field setters directly; on other players they become
 * ModProposals submissions, which are listed and voted on in the council tab. Values being dragged
 * sit in a static draft table until the mouse is released, so one drag yields one proposal.
 */
using UnityEngine;

namespace LycansMods.Shared
{
    // Panneau POUR TOUS LES MODS : dès qu'un mod ajoute des options, elles apparaissent
    // ici automatiquement (un onglet par mod, plus le Conseil).
    // - Uniquement dans le lobby (pré-game) : hôte ET joueurs.
    // - L'hôte modifie les valeurs directement ; un joueur envoie des propositions au Conseil.
    // Fermé tant que ModConfigPanel.Replaced est vrai.
    internal sealed class ModConfigPanelBehaviour : MonoBehaviour
    {
        private const KeyCode ToggleKey = KeyCode.F11;

        /// <summary>
        /// Each change is paired with a CursorControl Request or Release in SetOpen, so it is
        /// changed only there.
        /// </summary>
        private bool _open;

        // Log « OnGUI » une seule fois (sinon on spamme le log à chaque frame).
        private bool _loggedFirstOnGui;
        /// <summary>
        /// Position and size of the window. GUILayout.Window returns the dragged rect each frame,
        /// and it is stored back here.
        /// </summary>
        private Rect _rect = new Rect(20f, 20f, 560f, 440f);
        private string _search = "";
        private Vector2 _tabScroll;
        private Vector2 _contentScroll;
        private string _selectedMod; // null = aucun onglet, sinon nom du mod, ou CouncilTabId
        private const string CouncilTabId = "\0council";

        private void Awake()
        {
            Log.Info("[ModConfigPanel] Awake : composant créé, en attente de " + ToggleKey + ".");
        }

        private void OnEnable() { Log.Info("[ModConfigPanel] OnEnable."); }

        private void OnDisable() { Log.Info("[ModConfigPanel] OnDisable (le composant vient d'être désactivé !)."); }

        private void OnDestroy()
        {
            Log.Info("[ModConfigPanel] OnDestroy (le composant vient d'être détruit !).");
            // Releases the cursor request still held by an open window, because SetOpen(false)
            // will not run after destruction.
            if (_open) CursorControl.Release();
        }

        private void Update()
        {
            // On trace l'état de chaque condition (au plus toutes les 3 s).
            string why;
            // Evaluated every frame, not only on a key press, so the reason can be logged and the
            // window closed as soon as the lobby is left.
            bool can = CanConfigure(out why);
            Log.Throttled("modconfigpanel.state", 3f, "[ModConfigPanel] CanConfigure=" + can + " (" + why + ")");

            // Replaced takes priority over the key: the window stays closed and F11 is not read.
            if (ModConfigPanel.Replaced) { SetOpen(false); return; }

            if (Input.GetKeyDown(ToggleKey))
            {
                Log.Info("[ModConfigPanel] " + ToggleKey + " détecté (appui). CanConfigure=" + can + " (" + why + ")");
                // Flips the window only when the lobby check passes; a press elsewhere is logged
                // and dropped.
                if (can) SetOpen(!_open);
                else Log.Info("[ModConfigPanel] Touche ignorée : condition non remplie (" + why + ").");
            }
            if (!can) SetOpen(false);   // fermeture si on sort du lobby
        }

        private void SetOpen(bool value)
        {
            // Keeps Request and Release balanced: outside the lobby, Update closes an already
            // closed window every frame, and this guard makes that release nothing.
            if (_open == value) return;
            _open = value;
            if (value) CursorControl.Request(); else CursorControl.Release();
        }

        // Ouverture autorisée uniquement dans le pré-game (lobby).
        private static bool CanConfigure(out string reason)
        {
            // Checks run in order and the first one that fails sets the reason; a session that has
            // left pregame reports its current state.
            GameManager gm = GameManager.Instance;
            if (gm == null) { reason = "GameManager.Instance == null (pas en partie ?)"; return false; }
            if (gm.Runner == null) { reason = "Runner == null"; return false; }
            if (!gm.Runner.IsRunning) { reason = "Runner.IsRunning == false"; return false; }
            if (GameManager.LocalGameState != GameState.EGameState.Pregame)
            { reason = "état de partie = " + GameManager.LocalGameState + " (attendu Pregame)"; return false; }
            reason = "ok";
            return true;
        }

        // L'hôte décide : change les valeurs directement.
        private static bool IsHost()
        {
            // With no GameManager or runner the local player counts as not host, so changes go to
            // proposals.
            return GameManager.Instance?.Runner?.IsServer ?? false;
        }

        private void OnGUI()
        {
            if (!_loggedFirstOnGui)
            {
                _loggedFirstOnGui = true;
                Log.Info("[ModConfigPanel] OnGUI appelé pour la première fois (Unity invoque bien ce composant).");
            }
            // The first-call log above runs even while the window is closed; nothing is drawn
            // until it is open.
            if (!_open) return;
            string role = IsHost() ? "hôte" : "joueur — tes changements deviennent des propositions";
            // The role text in the title is recomputed from IsHost on every draw.
            _rect = GUILayout.Window(113755157, _rect, DrawWindow,
                "Configuration des mods · " + role + " (" + ToggleKey + " pour fermer)");
        }

        private void DrawWindow(int id)
        {
            // Sections returns a sorted array built under the registry lock, so tabs and content
            // use the same list for this frame.
            var sections = ModConfigRegistry.Sections;
            var conflicts = HookPipeline.ConflictMessages;

            // Hook conflicts are shown in red above the tabs, and the previous colour is restored
            // so later controls are unaffected.
            if (conflicts.Count > 0)
            {
                Color prev = GUI.color;
                GUI.color = new Color(1f, 0.35f, 0.35f);
                foreach (string message in conflicts) GUILayout.Label("ERREUR — " + message);
                GUI.color = prev;
                GUILayout.Space(6f);
            }

            GUILayout.BeginHorizontal();

            // Colonne gauche : recherche + liste des mods (un onglet par mod, plus le Conseil).
            GUILayout.BeginVertical(GUILayout.Width(170f));
            GUILayout.Label("Recherche");
            _search = GUILayout.TextField(_search, GUILayout.Width(160f));
            GUILayout.Space(6f);

            _tabScroll = GUILayout.BeginScrollView(_tabScroll, GUILayout.Width(170f), GUILayout.Height(330f));
            // The search matches mod names as a case-insensitive substring, and an empty or
            // whitespace-only box shows every tab. The council tab is drawn outside this filter,
            // so it stays listed.
            string needle = _search.Trim().ToLowerInvariant();
            foreach (ModConfigSection section in sections)
            {
                if (needle.Length > 0 && section.ModName.ToLowerInvariant().IndexOf(needle, System.StringComparison.Ordinal) < 0) continue;
                DrawTabButton(section.ModName, section.ModName);
            }
            GUILayout.EndScrollView();
            GUILayout.Space(6f);
            DrawTabButton(CouncilTabId, "Conseil");
            GUILayout.EndVertical();

            GUILayout.Space(10f);

            // Colonne droite : réglages du mod sélectionné.
            GUILayout.BeginVertical();
            _contentScroll = GUILayout.BeginScrollView(_contentScroll, GUILayout.Height(380f));
            DrawSelectedContent(sections);
            GUILayout.EndScrollView();
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
            // Only the top 20 pixels act as the drag handle, so sliders and buttons below keep
            // their clicks.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 20f));
        }

        private void DrawTabButton(string id, string label)
        {
            bool selected = _selectedMod == id;
            // A toggle styled as a button gives radio behaviour. Clicking the selected tab again
            // clears the selection, and clicking another tab moves the selection to it. A tab
            // hidden by the search stays selected, and its content still shows.
            bool clicked = GUILayout.Toggle(selected, label, "Button");
            if (clicked) _selectedMod = id;
            else if (selected) _selectedMod = null;
        }

        private void DrawSelectedContent(System.Collections.Generic.IReadOnlyList<ModConfigSection> sections)
        {
            if (_selectedMod == null)
            {
                GUILayout.Label("Choisis un mod à gauche (ou cherche son nom).");
                return;
            }

            if (_selectedMod == CouncilTabId)
            {
                DrawCouncil();
                return;
            }

            ModConfigSection section = null;
            // Tabs are matched by ModName. A selected name with no section in this frame's list
            // shows the not-loaded message.
            foreach (var s in sections) if (s.ModName == _selectedMod) { section = s; break; }
            if (section == null) { GUILayout.Label("Ce mod n'est plus chargé."); return; }

            bool enabled = section.GetEnabled();
            GUILayout.BeginHorizontal();
            bool newEnabled = GUILayout.Toggle(enabled, "", GUILayout.Width(20f));
            GUILayout.Label("<b>" + section.ModName + "</b>", RichLabel);
            GUILayout.EndHorizontal();
            // SetEnabled is null for info sections, so toggling them does nothing and the checkbox
            // snaps back next frame since GetEnabled always returns true. A player who is not the
            // host proposes the change to the council, 0/1 as a bool field, and it snaps back too.
            if (newEnabled != enabled && section.SetEnabled != null)
            {
                if (IsHost()) section.SetEnabled(newEnabled);
                else ModProposals.Submit(section.ModName, ModProposals.EnabledField, ToRaw(ModConfigFieldType.Bool, enabled), ToRaw(ModConfigFieldType.Bool, newEnabled));
            }
            // The rest of the panel follows newEnabled, the value returned by this frame's
            // checkbox, rather than the value read before it.
            if (!newEnabled)
            {
                GUILayout.Label("Mod désactivé.");
                return;
            }

            if (!IsHost())
            {
                GUILayout.Label("Tu n'es pas l'hôte : tes changements ci-dessous deviennent des propositions envoyées au Conseil (onglet à gauche).", RichLabel);
                GUILayout.Space(6f);
            }
            GUILayout.Space(8f);
            foreach (var field in section.Fields)
                DrawField(section.ModName, field);
        }

        private static GUIStyle _richLabel;
        /// <summary>
        /// Created on first use because GUI.skin is read only during OnGUI, and the first use
        /// happens inside the window callback.
        /// </summary>
        private static GUIStyle RichLabel => _richLabel ?? (_richLabel = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true });

        /// <summary>
        /// A player's value for a field while the mouse still holds its control, by mod and label:
        /// a dragged slider shows it, and it becomes one proposal once the mouse is let go.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, object> _drafts = new System.Collections.Generic.Dictionary<string, object>();

        /// <summary>
        /// Each frame shows the live value, or a pending draft if there is one, and lets the
        /// control change it. If the result is unchanged, the draft is cleared. The host writes it
        /// through Set. A player still holding the mouse updates the draft, and a player who has
        /// let go submits one proposal from the live value to the new one.
        /// </summary>
        private static void DrawField(string modName, ModConfigField field)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(20f);
            GUILayout.Label(field.Label, GUILayout.Width(150f));
            object value = field.Get();
            // The old raw value comes from the live setting before any draft replaces it, so a
            // proposal compares against the actual setting, not an intermediate drag position.
            float raw = ToRaw(field.Type, value);
            object original = value;
            string draftKey = modName + "/" + field.Label;
            if (_drafts.TryGetValue(draftKey, out object draft)) value = draft;

            switch (field.Type)
            {
                case ModConfigFieldType.Bool:
                    value = GUILayout.Toggle((bool)value, "");
                    break;
                case ModConfigFieldType.Int:
                    {
                        // The int is shown and kept by truncation, so dragging to 4.9 gives 4.
                        float sliderValue = GUILayout.HorizontalSlider((int)value, field.Min, field.Max, GUILayout.Width(120f));
                        GUILayout.Label(((int)sliderValue).ToString(), GUILayout.Width(32f));
                        value = (int)sliderValue;
                        break;
                    }
                case ModConfigFieldType.Float:
                    {
                        float sliderValue = GUILayout.HorizontalSlider((float)value, field.Min, field.Max, GUILayout.Width(120f));
                        GUILayout.Label(sliderValue.ToString("0.0"), GUILayout.Width(40f));
                        value = sliderValue;
                        break;
                    }
                case ModConfigFieldType.Choice:
                    {
                        // Each click moves to the next option and wraps: with three options, index
                        // 2 goes to 0. With no options the count is 1, so the index stays 0.
                        int count = field.Options?.Length ?? 1;
                        if (GUILayout.Button(field.Format((int)value), GUILayout.Width(160f)))
                            value = ((int)value + 1) % count;
                        break;
                    }
            }
            GUILayout.EndHorizontal();

            // Returning to the live value, for example by dragging back to the start, drops any
            // draft and sends nothing.
            if (object.Equals(value, original)) { _drafts.Remove(draftKey); return; } // rien si inchangé
            if (IsHost()) { field.Set(value); return; }             // hôte : direct

            // Joueur : proposition au Conseil, une seule par glissement, quand la souris est lâchée.
            if (GUIUtility.hotControl != 0) { _drafts[draftKey] = value; return; }
            // Reached only when no control holds the mouse. The draft is cleared before
            // submitting, so the next frame shows the live value again.
            _drafts.Remove(draftKey);
            float newRaw = ToRaw(field.Type, value);
            ModProposals.Submit(modName, field.Label, raw, newRaw);
            Log.Info("[ModConfigPanel] Proposition envoyée : " + modName + " / " + field.Label);
        }

        /// <summary>
        /// Uses the same encoding as ModConfigField.GetRaw, so proposal values mean the same as
        /// field raw values; an unknown type gives 0.
        /// </summary>
        private static float ToRaw(ModConfigFieldType type, object value)
        {
            switch (type)
            {
                case ModConfigFieldType.Bool:   return (bool)value ? 1f : 0f;
                case ModConfigFieldType.Int:    return (int)value;
                case ModConfigFieldType.Choice: return (int)value;
                case ModConfigFieldType.Float:  return (float)value;
                default:                        return 0f;
            }
        }

        private void DrawCouncil()
        {
            GUILayout.Label("<b>Conseil</b>", RichLabel);
            GUILayout.Space(6f);
            // When IsAvailable is false, no slot list is read and no council controls appear.
            if (!ModProposals.IsAvailable)
            {
                GUILayout.Label("Indisponible : le mod « Lycans Council » n'est pas chargé.");
                return;
            }
            var slots = ModProposals.List();
            if (slots.Count == 0)
            {
                GUILayout.Label("Aucune proposition en cours.");
                return;
            }
            bool isHost = IsHost();
            // Sans joueur local (-1), pas de boutons de vote.
            int localPlayerId = PlayerController.Local != null ? PlayerController.Local.Ref.PlayerId : -1;
            foreach (var slot in slots) DrawProposal(slot, isHost, localPlayerId);
        }

        private static void DrawProposal(ProposalSlot slot, bool isHost, int localPlayerId)
        {
            GUILayout.BeginVertical("Box");
            GUILayout.Label("<b>" + slot.ModName + " / " + slot.FieldLabel + "</b>  —  " + DescribeStatus(slot.Status), RichLabel);
            // Values are shown in raw float form, so a Bool proposal reads 0 → 1 and a Choice
            // shows indexes rather than option text.
            GUILayout.Label("Proposé par le joueur #" + slot.AuthorPlayerId + " : " + slot.OldValueRaw.ToString("0.##") + " → " + slot.NewValueRaw.ToString("0.##"));
            switch (slot.Status)
            {
                case ProposalStatus.PendingHost:
                    // At this stage only the host can open the vote or reject the proposal.
                    if (isHost)
                    {
                        GUILayout.BeginHorizontal();
                        if (GUILayout.Button("Ouvrir le vote")) ModProposals.HostDecide(slot.Index, true);
                        if (GUILayout.Button("Rejeter")) ModProposals.HostDecide(slot.Index, false);
                        GUILayout.EndHorizontal();
                    }
                    else
                    {
                        GUILayout.Label("En attente de l'hôte.");
                    }
                    break;
                case ProposalStatus.Voting:
                    GUILayout.Label("Votes : " + slot.VotesFor + " pour / " + slot.VotesAgainst + " contre");
                    GUILayout.BeginHorizontal();
                    // Vote buttons need a local player id. The host also gets a close button, so
                    // the host votes like any other player and can also end the vote.
                    if (localPlayerId >= 0)
                    {
                        if (GUILayout.Button("Voter pour")) ModProposals.Vote(slot.Index, true);
                        if (GUILayout.Button("Voter contre")) ModProposals.Vote(slot.Index, false);
                    }
                    if (isHost && GUILayout.Button("Clôturer le vote")) ModProposals.HostCloseVote(slot.Index);
                    GUILayout.EndHorizontal();
                    break;
                case ProposalStatus.Accepted:
                    GUILayout.Label("Acceptée — en cours d'application.");
                    break;
                case ProposalStatus.Rejected:
                    GUILayout.Label("Rejetée.");
                    break;
            }
            GUILayout.EndVertical();
            GUILayout.Space(6f);
        }

        // Libellé lisible du statut d'une proposition.
        private static string DescribeStatus(ProposalStatus status)
        {
            switch (status)
            {
                case ProposalStatus.PendingHost: return "en attente de l'hôte";
                case ProposalStatus.Voting:      return "au vote";
                case ProposalStatus.Accepted:    return "acceptée";
                case ProposalStatus.Rejected:    return "rejetée";
                default:                         return status.ToString();
            }
        }
    }
}
