using UnityEngine;

namespace OdinsSaga
{
    // The page Odin reads from: the day's saga, the lifetime Deeds page, or a past saga, one at a
    // time. Drawn with the engine's immediate-mode GUI and faded in unscaled time, so it keeps its
    // pace while the game is paused.
    internal class SagaPanel : MonoBehaviour
    {
        internal static SagaPanel Instance;
        private const float Width = 640f;
        private const float Height = 420f;
        private const float TitleHeight = 40f;

        private string _title;          // null while no page is shown
        private string _body;
        private bool _held;             // the farewell page stays fully shown until HideNow
        private bool _deeds;            // the page shown is the Deeds page
        private int _past = -1;         // which past saga is shown, -1 when it is not a past saga
        private float _fullAt;          // the fade in ends here
        private float _fadeIn;
        private float _fadeAt;          // the fade out starts here
        private float _fadeOut;         // and takes this long, 0 = gone at once
        private GUIStyle _style;

        private void Awake() => Instance = this;

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        // Shows a saga. The farewell holds it fully shown until HideNow; any other fades in, stays
        // ShowSeconds and fades out.
        internal bool ShowSaga(SagaRecord record, bool holdFull = false)
        {
            if (record == null) return false;
            Show(record.Title, SagaWriter.Body(record, holdFull));
            _held = holdFull;
            return true;
        }

        internal void HideNow()
        {
            _title = null;
            _held = false;
            _deeds = false;
            _past = -1;
        }

        private void Show(string title, string body)
        {
            HideNow();
            _title = title;
            _body = body;
            _fadeIn = Plugin.FadeInSeconds.Value;
            _fullAt = Time.unscaledTime + _fadeIn;
            _fadeAt = _fullAt + Plugin.ShowSeconds.Value;
            _fadeOut = Plugin.FadeOutSeconds.Value;
        }

        private void Update()
        {
            if (_title != null && !_held && Time.unscaledTime >= _fadeAt + _fadeOut) HideNow();
            // While the door is held, neither key changes the page.
            if (_held || !Chronicle.Ready) return;
            if (Plugin.DeedsKey.Value.IsDown()) ToggleDeeds();
            else if (Plugin.PastSagaKey.Value.IsDown()) ShowPast();
        }

        private void ToggleDeeds()
        {
            float now = Time.unscaledTime;
            if (!_deeds)
            {
                Show("The Deeds of " + Player.m_localPlayer.GetPlayerName(), SagaWriter.DeedsBody(Chronicle.Life));
                _deeds = true;
            }
            else if (now < _fadeAt)
            {
                // Shown: closed with a fade of FadeInSeconds.
                _fullAt = _fadeAt = now;
                _fadeOut = Plugin.FadeInSeconds.Value;
            }
            else
            {
                // Fading out: back in full.
                _fullAt = now;
                _fadeAt = now + Plugin.ShowSeconds.Value;
                _fadeOut = Plugin.FadeOutSeconds.Value;
            }
        }

        // The first press shows the latest saga; each press while one is shown goes one further
        // back, and past the oldest starts again at the latest.
        private void ShowPast()
        {
            if (Chronicle.History.Count == 0) return;
            int next = _past < 0 ? 0 : (_past + 1) % Chronicle.History.Count;
            ShowSaga(Chronicle.History[next]);
            _past = next;
        }

        private float Opacity(float now)
        {
            if (_held || (now >= _fullAt && now < _fadeAt)) return 1f;
            if (now < _fullAt) return System.Math.Max(0f, 1f - (_fullAt - now) / _fadeIn);
            return _fadeOut > 0f ? 1f - (now - _fadeAt) / _fadeOut : 0f;
        }

        private void OnGUI()
        {
            if (_title == null) return;
            float opacity = Opacity(Time.unscaledTime);
            if (_style == null) _style = new GUIStyle { richText = true, wordWrap = true };

            // PositionX, PositionY: 0,0 is the bottom left of the screen, while GUI rows count
            // from the top.
            float x = Plugin.PositionX.Value * (Screen.width - Width);
            float y = (1f - Plugin.PositionY.Value) * (Screen.height - Height);
            var color = GUI.color;
            GUI.color = new Color(color.r, color.g, color.b, opacity);
            GUI.Label(new Rect(x, y, Width, TitleHeight), "<b>" + _title + "</b>", _style);
            GUI.Label(new Rect(x, y + TitleHeight, Width, Height - TitleHeight), _body, _style);
            GUI.color = color;
        }
    }
}
