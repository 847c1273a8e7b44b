/*
 * Draws debug lines. The static entry points convert world points to screen pixels, then to
 * normalized 0..1 screen coordinates, and queue them on the LineComponent singleton, which is
 * created on first use. A coroutine started in Start waits for the end of each frame and draws
 * every queued line with immediate-mode GL in an orthographic 0..1 space, ageing and dropping the
 * timed lines.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Jalvanor.Thylacine.Commons.Util;

namespace Jalvanor.Thylacine.Commons.Util
{
    public static class Line
    {
        public static void Draw(Vector2 p1, Vector2 p2, Color color, float time)
        {
            DrawWorld(p1, p2, color, time);
        }

        public static void DrawWorld(Vector2 p1, Vector2 p2, Color color, float time)
        {
            // Camera.main must exist; the Vector2 cast keeps only screen x and y.
            p1 = (Vector2)Camera.main.WorldToScreenPoint(p1);
            p2 = (Vector2)Camera.main.WorldToScreenPoint(p2);
            DrawScreen(p1, p2, color, time);
        }

        public static void DrawScreen(Vector2 p1, Vector2 p2, Color color, float time)
        {
            // Dividing by the screen size puts (0,0) at bottom-left and (1,1) at top-right,
            // matching GL.LoadOrtho.
            p1.x /= Screen.width;
            p2.x /= Screen.width;
            p1.y /= Screen.height;
            p2.y /= Screen.height;
            DrawNormalizedScreen(p1, p2, color, time);
        }

        public static void DrawNormalizedScreen(Vector2 p1, Vector2 p2, Color color, float time)
        {
            LineComponent.Instance.AddLine(p1, p2, color, time);
        }
    }

    public class LineComponent : MonoSingleton<LineComponent>
    {
        public class Line
        {
            public Vector2 p1;
            public Vector2 p2;            
            public Color col;
            /// <summary>
            /// Remaining lifetime in seconds; a line added with zero or a negative value is never
            /// aged, so it stays drawn indefinitely.
            /// </summary>
            public float t;

            public Line(Vector2 p1, Vector2 p2, Color c, float t)
            {
                this.p1 = p1;
                this.p2 = p2;
                this.col = c;
                this.t = t;
            }
        }

        private Material mat;
        private List<Line> lines = new List<Line>();

        public void AddLine(Vector2 p1, Vector2 p2, Color c, float t)
        {
            lines.Add(new Line(p1, p2, c, t));
        }

        private void Start()
        {
            StartCoroutine(Drawing());
        }

        private IEnumerator Drawing()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();

                // The material is created on the first drawing frame and reused afterwards.
                if (!mat)
                {
                    mat = new Material(Shader.Find("RalraVia/VertexColor"));
                }

                GL.PushMatrix();
                mat.SetPass(0);
                GL.LoadOrtho();
                GL.Begin(GL.LINES);
                for (int i = 0; i < lines.Count; i++)
                {
                    GL.Color( lines[i].col );
                    GL.Vertex3( lines[i].p1.x, lines[i].p1.y, 0);
                    GL.Vertex3( lines[i].p2.x, lines[i].p2.y, 0);

                    // A timed line is still drawn on the frame its time runs out; the i-- after
                    // RemoveAt makes the loop revisit the index the next line slid into.
                    if (lines[i].t > 0)
                    {
                        lines[i].t -= Time.deltaTime;
                        if (lines[i].t <= 0)
                        {
                            lines.RemoveAt(i--);
                        }
                    }
                }
                GL.End();
                GL.PopMatrix();
            }
        }
    }
}
