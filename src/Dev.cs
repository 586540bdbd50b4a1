/*
 * On-screen log of short messages. Static Write starts a coroutine on the registered canvas, which
 * puts a new row at the top of the list, restacks the rows, trims them to MessageLimit and removes
 * the row after its show time. sort_list places each row directly below the previous one by its
 * rect height and fades the panels by 0.1 alpha per position. HudLogRow holds a row's text, image
 * and starting alpha.
 */
using UnityEngine;

namespace Oblerio
{
    public class HudLogCanvas : MonoBehaviour
    {
        /// <summary>
        /// Set by the most recent Awake; static Write does nothing while it is null.
        /// </summary>
        private static HudLogCanvas Instance;
        public HudLogRow HudLogRowPrefab;
        public float PositionLerp = 10;
        public int MessageLimit = 4;

        private System.Collections.Generic.List<HudLogRow> rows = new System.Collections.Generic.List<HudLogRow>();
        private void Awake()
        {
            HudLogCanvas.Instance = this;
        }

        /// <summary>
        /// Destroys any rows left over from before each time the canvas is enabled.
        /// </summary>
        void OnEnable()
        {
            foreach (var row in rows)
                Destroy(row.gameObject);

            rows.Clear();
        }

        System.Collections.IEnumerator Write(string msg, float show_time)
        {
            HudLogRow new_row = Instantiate(HudLogCanvas.Instance.HudLogRowPrefab);
            new_row.transform.SetParent(HudLogCanvas.Instance.transform, false);
            new_row.Text.text = msg.ToString();
            new_row.Time = Time.time + show_time;

            HudLogCanvas.Instance.rows.Insert(0, new_row);
            // Waiting one frame lets the new row's Start set its Image and InitPanelAlpha, which
            // sort_list reads.
            yield return null;

            sort_list();

            // Rows past MessageLimit are dropped, oldest first; with MessageLimit 4, every row from
            // index 4 on, also when several messages came in the same frame.
            while (HudLogCanvas.Instance.rows.Count > MessageLimit)
            {
                var last_row = HudLogCanvas.Instance.rows[MessageLimit];
                Destroy(last_row.gameObject);
                HudLogCanvas.Instance.rows.Remove(last_row);
            }

            yield return new WaitForSeconds(show_time);

            // The row may already have been trimmed or cleared by OnEnable; only a row that is
            // still listed is removed and destroyed here.
            if (HudLogCanvas.Instance.rows.Contains(new_row))
            {
                HudLogCanvas.Instance.rows.Remove(new_row);
                Destroy(new_row.gameObject);

                sort_list();
            }
        }
        void sort_list()
        {
            HudLogRow prev_row = null;
            for (int i = 0; i < HudLogCanvas.Instance.rows.Count; i++)
            {
                var row = HudLogCanvas.Instance.rows[i];
                var row_trans = row.transform as RectTransform;

                var row_pos = row_trans.localPosition;

                // The newest row, at index 0, sits at y 0; each later row starts where the
                // previous one's height ends.
                if (prev_row == null)
                    row_pos.y = 0;
                else
                    row_pos.y = prev_row.transform.localPosition.y - (prev_row.transform as RectTransform).rect.height;

                row_trans.localPosition = row_pos;

                // e.g. with a starting alpha of 0.8, the row at index 2 gets 0.6.
                var alpha = row.InitPanelAlpha - 0.1f * i;
                var color = row.Image.color;
                color.a = alpha;
                row.Image.color = color;

                prev_row = row;
            }
        }

        void FixedUpdate()
        {
        }

        public static void Write(object msg)
        {
            // Default show time is 8 seconds.
            Write(msg, 8);
        }


        public static void Write(object msg, float show_time)
        {
            if (HudLogCanvas.Instance == null || msg == null) return;
            HudLogCanvas.Instance.StartCoroutine(HudLogCanvas.Instance.Write(msg.ToString(), show_time));
        }
    }

    public class HudLogRow : MonoBehaviour
    {
        public UnityEngine.UI.Text Text;
        public float Height;
        public float InitPanelAlpha;

        public float Time;

        [HideInInspector] public UnityEngine.UI.Image Image;
        void Start()
        {
            Image = GetComponent<UnityEngine.UI.Image>();
            InitPanelAlpha = Image.color.a;
        }
    }
}
