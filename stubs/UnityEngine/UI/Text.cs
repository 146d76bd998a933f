// Stand-in for the engine's text: Text, Font, the text generator and its settings. Glyphs are laid out with the font's metrics; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine {
	public enum TextAnchor {
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum HorizontalWrapMode {
		Wrap = 0,
		Overflow = 1
	}

	public enum VerticalWrapMode {
		Truncate = 0,
		Overflow = 1
	}

	/// <summary>Metrics of one glyph, in pixels at the font's size.</summary>
	public struct CharacterInfo {
		public int advance;
		public int bearing;
		public int minX;
		public int maxX;
		public int minY;
		public int maxY;
		public Vector2 uvTopLeft;
		public Vector2 uvTopRight;
		public Vector2 uvBottomLeft;
		public Vector2 uvBottomRight;
	}

	//--------------------------------------------------------------
	/// <summary>
	/// A dynamic font without glyph art: every printable character has a glyph, half the font size
	/// wide below U+1100 and a full em wide above (the wide CJK ranges).
	/// </summary>
	public class Font : Object {
		[SerializeField] private int _fontSize = 16;

		public int fontSize { get { return _fontSize; } }
		/// <summary>About 0.9 em above the baseline, as common sans fonts.</summary>
		public int ascent { get { return Mathf.CeilToInt(_fontSize * 0.9f); } }
		/// <summary>About 1.15 em between baselines, as common sans fonts.</summary>
		public int lineHeight { get { return Mathf.RoundToInt(_fontSize * 1.15f); } }
		public bool dynamic { get { return true; } }

		public bool GetCharacterInfo(char ch, out CharacterInfo info) {
			info = default(CharacterInfo);
			if (char.IsControl(ch)) {
				return false;
			}
			int width = ch < '\u1100' ? (_fontSize + 1) / 2 : _fontSize;
			info.advance = width;
			info.maxX = width;
			info.maxY = ascent;
			info.minY = ascent - _fontSize;
			return true;
		}
	}

	//--------------------------------------------------------------
	public struct TextGenerationSettings {
		public Font font;
		public Color color;
		public int fontSize;
		public float lineSpacing;
		public bool richText;
		public float scaleFactor;
		public TextAnchor textAnchor;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize;
		public int resizeTextMaxSize;
		public HorizontalWrapMode horizontalOverflow;
		public VerticalWrapMode verticalOverflow;
		public Vector2 generationExtents;
		public Vector2 pivot;
	}

	/// <summary>Lays text out into lines and glyph quads (four vertices a glyph).</summary>
	public sealed class TextGenerator {
		private struct Line {
			public int start;
			public int end;
			public float width;
		}

		private readonly List<UIVertex> _verts = new List<UIVertex>();

		public IList<UIVertex> verts { get { return _verts; } }

		/// <summary>Drops the last layout.</summary>
		public void Invalidate() { _verts.Clear(); }

		private static float glyphScale(TextGenerationSettings s) {
			return s.fontSize > 0 && s.font.fontSize > 0 ? (float)s.fontSize / s.font.fontSize : 1f;
		}

		private static float lineStep(TextGenerationSettings s) {
			return s.font.lineHeight * glyphScale(s) * s.lineSpacing;
		}

		/// <summary>Splits at '\n' and, when maxWidth is above 0, before a glyph that would pass it.</summary>
		private static List<Line> breakLines(string str, TextGenerationSettings s, float maxWidth) {
			var lines = new List<Line>();
			float scale = glyphScale(s);
			var line = new Line();
			for (int i = 0; i < str.Length; i++) {
				if (str[i] == '\n') {
					line.end = i;
					lines.Add(line);
					line = new Line { start = i + 1 };
					continue;
				}
				CharacterInfo ci;
				float w = s.font.GetCharacterInfo(str[i], out ci) ? ci.advance * scale : 0f;
				if (maxWidth > 0f && i > line.start && line.width + w > maxWidth) {
					line.end = i;
					lines.Add(line);
					line = new Line { start = i };
				}
				line.width += w;
			}
			line.end = str.Length;
			lines.Add(line);
			return lines;
		}

		private static float wrapWidth(TextGenerationSettings s) {
			return s.horizontalOverflow == HorizontalWrapMode.Wrap ? s.generationExtents.x : 0f;
		}

		public float GetPreferredWidth(string str, TextGenerationSettings settings) {
			if (settings.font == null) {
				return 0f;
			}
			float width = 0f;
			foreach (Line l in breakLines(str, settings, 0f)) {
				width = Mathf.Max(width, l.width);
			}
			return width;
		}

		public float GetPreferredHeight(string str, TextGenerationSettings settings) {
			if (settings.font == null) {
				return 0f;
			}
			return breakLines(str, settings, wrapWidth(settings)).Count * lineStep(settings);
		}

		/// <summary>Places the lines in the extents by the anchor and emits each glyph's quad.</summary>
		public bool Populate(string str, TextGenerationSettings settings) {
			_verts.Clear();
			if (settings.font == null) {
				return false;
			}
			float scale = glyphScale(settings);
			float step = lineStep(settings);
			Vector2 ext = settings.generationExtents;
			int col = (int)settings.textAnchor % 3;
			int row = (int)settings.textAnchor / 3;
			List<Line> lines = breakLines(str, settings, wrapWidth(settings));
			float left = -settings.pivot.x * ext.x;
			float top = (1f - settings.pivot.y) * ext.y - (ext.y - lines.Count * step) * row * 0.5f;
			var v = new UIVertex { color = settings.color };
			for (int n = 0; n < lines.Count; n++) {
				Line l = lines[n];
				float x = left + (ext.x - l.width) * col * 0.5f;
				float baseline = top - n * step - settings.font.ascent * scale;
				for (int i = l.start; i < l.end; i++) {
					CharacterInfo ci;
					if (!settings.font.GetCharacterInfo(str[i], out ci)) {
						continue;
					}
					float x0 = x + ci.minX * scale, x1 = x + ci.maxX * scale;
					float y0 = baseline + ci.minY * scale, y1 = baseline + ci.maxY * scale;
					v.position = new Vector3(x0, y1, 0f); v.uv0 = ci.uvTopLeft; _verts.Add(v);
					v.position = new Vector3(x1, y1, 0f); v.uv0 = ci.uvTopRight; _verts.Add(v);
					v.position = new Vector3(x1, y0, 0f); v.uv0 = ci.uvBottomRight; _verts.Add(v);
					v.position = new Vector3(x0, y0, 0f); v.uv0 = ci.uvBottomLeft; _verts.Add(v);
					x += ci.advance * scale;
				}
			}
			return true;
		}
	}
}

namespace UnityEngine.UI {
	/// <summary>A text label; the host prints the text of the active ones.</summary>
	public class Text : MaskableGraphic {
		[SerializeField] private Font m_Font;
		[SerializeField] private int m_FontSize = 14;
		[SerializeField] private float m_LineSpacing = 1f;
		[SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
		[SerializeField] private bool m_RichText = true;
		[SerializeField] private bool m_BestFit;
		[SerializeField] private int m_MinSize = 10;
		[SerializeField] private int m_MaxSize = 40;
		[SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
		[SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
		[SerializeField] protected string m_Text = string.Empty;

		/// <summary>Set while the mesh is built from the font's glyphs.</summary>
		protected bool m_DisableFontTextureRebuiltCallback;

		[System.NonSerialized] private TextGenerator _generator;
		[System.NonSerialized] private TextGenerator _layoutGenerator;

		public virtual string text {
			get { return m_Text; }
			set {
				string t = value ?? string.Empty;
				if (m_Text == t) {
					return;
				}
				m_Text = t;
				SetVerticesDirty();
			}
		}

		public Font font { get { return m_Font; } set { m_Font = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
		public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }

		public TextGenerator cachedTextGenerator {
			get { return _generator ?? (_generator = new TextGenerator()); }
		}

		/// <summary>The generator that measures the preferred sizes.</summary>
		public TextGenerator cachedTextGeneratorForLayout {
			get { return _layoutGenerator ?? (_layoutGenerator = new TextGenerator()); }
		}

		/// <summary>Settings for laying the text out in extents; a dynamic font takes the text's sizes.</summary>
		public TextGenerationSettings GetGenerationSettings(Vector2 extents) {
			var settings = new TextGenerationSettings();
			settings.generationExtents = extents;
			if (font != null && font.dynamic) {
				settings.fontSize = m_FontSize;
				settings.resizeTextMinSize = m_MinSize;
				settings.resizeTextMaxSize = m_MaxSize;
			}
			settings.textAnchor = m_Alignment;
			settings.scaleFactor = 1f;
			settings.color = color;
			settings.font = font;
			settings.pivot = rectTransform.pivot;
			settings.richText = m_RichText;
			settings.lineSpacing = m_LineSpacing;
			settings.resizeTextForBestFit = m_BestFit;
			settings.horizontalOverflow = m_HorizontalOverflow;
			settings.verticalOverflow = m_VerticalOverflow;
			return settings;
		}

		/// <summary>Width of the widest line, unwrapped.</summary>
		public virtual float preferredWidth {
			get { return cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)); }
		}

		/// <summary>Height of the lines wrapped at the rect's width.</summary>
		public virtual float preferredHeight {
			get {
				var extents = new Vector2(rectTransform.rect.width, 0f);
				return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, GetGenerationSettings(extents));
			}
		}

		/// <summary>One quad a glyph, laid out in the rect.</summary>
		protected override void OnPopulateMesh(VertexHelper toFill) {
			if (font == null) {
				return;
			}
			m_DisableFontTextureRebuiltCallback = true;
			cachedTextGenerator.Populate(text, GetGenerationSettings(rectTransform.rect.size));
			toFill.Clear();
			IList<UIVertex> glyphVerts = cachedTextGenerator.verts;
			for (int i = 0; i < glyphVerts.Count; i++) {
				toFill.AddVert(glyphVerts[i]);
				if ((i & 3) == 3) {
					toFill.AddTriangle(i - 3, i - 2, i - 1);
					toFill.AddTriangle(i - 1, i, i - 3);
				}
			}
			m_DisableFontTextureRebuiltCallback = false;
		}
	}
}
