/*
 * Replaces Unity UI Text mesh building for non-dynamic fonts: it strips `<ruby=...>base</ruby>`
 * markup into a plain string, lays that string out into wrapped lines and glyph quads, then lays
 * out each ruby string above its base glyphs. OnPopulateMesh reruns RubyText.readRuby only when
 * the text hash changes, builds settings with getSettings, and runs
 * CustomTextCache.createDispLines (analysisString, generateVertex, mapRubyToGlyphs) before copying
 * its quads out with addCharacterVertex. For each ruby it reads the mapped glyph range, gets a
 * pivot from RubyText.calcPivot and builds that ruby's quads in RubyTextCache. The ruby index
 * arrays are shared by reference between RubyText and both caches. The preferred-size getters
 * reuse the same string cache and the same CustomTextCache.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class uGUITextCustom : Text {
	/// <summary>
	/// One laid-out line. startIndex and endIndex are inclusive indices into the display string.
	/// width is in unscaled font units; generateVertex multiplies it by charScale.
	/// </summary>
	public struct LineInfo {
		public float width;
		public int startIndex;
		public int endIndex;

		/// <summary>
		/// Setting endIndex to -1 makes the inclusive range empty when startIndex is 0, so loops
		/// over the line run zero times.
		/// </summary>
		public void clear() {
			width = 0;
			endIndex = -1;
		}
	}

	/// <summary>
	/// Base for the main-text and ruby caches. It keeps its own copy of the settings and turns
	/// lineInfos into quads in verts. Subclasses fill lineInfos in analysisString and choose the
	/// anchor.
	/// </summary>
	private abstract class AbstractTextCache {
		/// <summary>
		/// This is a struct copy, so setScaleFactor changes only this cache's settings, never the
		/// caller's. The caller sees the final scale only through the value createDispLines
		/// returns.
		/// </summary>
		protected CustomTextGenerationSetting _settings = default(CustomTextGenerationSetting);
		public abstract List<LineInfo> lineInfos { get; }
		public abstract List<VertexInfo> verts { get; }
		/// <summary>
		/// Reused scratch value; because VertexInfo is a struct, verts.Add stores a copy each time.
		/// </summary>
		VertexInfo _vertexInfo = default(VertexInfo);


		public abstract float createDispLines(string inputText, CustomTextGenerationSetting settings);

		/// <summary>
		/// With best fit and isInitScaleFactor set, each layout starts at fontSize /
		/// resizeTextMaxSize. For example, fontSize 32 and max 64 give 0.5, which generateVertex
		/// turns into charScale 2, twice as large. calcCharScale can only raise the value from
		/// there.
		/// </summary>
		protected void setTextSettings(CustomTextGenerationSetting inputSettings, bool isInitScaleFactor) {
			_settings = inputSettings;
			if (isInitScaleFactor) {
				var settings = inputSettings.textGenerationSettings;
				if (settings.resizeTextForBestFit) {
					setScaleFactor(MathUtility.safeDivide((float)settings.font.fontSize, (float)settings.resizeTextMaxSize, (float)settings.font.fontSize));
				}
			}
		}

		protected void setScaleFactor(float scaleFactor) {
			_settings.textGenerationSettings.scaleFactor = scaleFactor;
		}

		protected abstract void analysisString(string dispString);

		/// <summary>
		/// Emits four vertices per glyph in top-left, top-right, bottom-right, bottom-left order,
		/// line by line. charScale is 1 / scaleFactor, so a scale factor of 2 draws glyphs at half
		/// size. Characters without glyph info emit nothing and do not advance chrNum.
		/// </summary>
		protected void generateVertex(string dispText) {
			TextGenerationSettings settings = _settings.textGenerationSettings;
			if (settings.font == null) {
				return;
			}

			float charScale = MathUtility.safeDivide(1f, settings.scaleFactor, 1f);
			int lineMax = getLineMax();
			UIVertex vertex = new UIVertex();
			// getLineMax can be below lineInfos.Count when vertical truncation applies, so lines
			// past it emit no quads.
			for (int line = 0; line < lineMax; line++) {
				// 作成した行の長さを取得 
				float stringWidth = lineInfos[line].width * charScale;
				// この行の左上の座標を求める 
				Vector3 position = getStartPosition(stringWidth, settings, line, lineMax - 1, charScale);

				// Counts only emitted glyphs in this line. Kerning is added as chrNum * kerning
				// per vertex instead of accumulating in position.
				int chrNum = 0;
				for (int chr = lineInfos[line].startIndex; chr <= lineInfos[line].endIndex; chr++) {
					CharacterInfo characterInfo;
					if (!settings.font.GetCharacterInfo(dispText[chr], out characterInfo)) {
						continue;
					}
					// 文字のインデックスは 8bit シフトしてある 
					int colorCode = characterInfo.bearing >> 8;
					float fOffset = (colorCode * Mathf.Pow(2, 8) + 128);

					// This vertex order matches the two triangles addCharacterVertex builds for
					// each quad: (0,1,2) and (2,3,0).
					for (int v = 0; v < VERTEXNUM; v++) {
						if (v == 0) {
							vertex.position.x = position.x + characterInfo.minX * charScale;
							vertex.position.y = position.y + characterInfo.maxY * charScale;
							vertex.uv0 = characterInfo.uvTopLeft;
						} else if (v == 1) {
							vertex.position.x = position.x + characterInfo.maxX * charScale;
							vertex.position.y = position.y + characterInfo.maxY * charScale;
							vertex.uv0 = characterInfo.uvTopRight;
						} else if (v == 2) {
							vertex.position.x = position.x + characterInfo.maxX * charScale;
							vertex.position.y = position.y + characterInfo.minY * charScale;
							vertex.uv0 = characterInfo.uvBottomRight;
						} else if (v == 3) {
							vertex.position.x = position.x + characterInfo.minX * charScale;
							vertex.position.y = position.y + characterInfo.minY * charScale;
							vertex.uv0 = characterInfo.uvBottomLeft;
						}
						vertex.position.x -= fOffset * charScale;
						// For the third glyph on a line, chrNum is 2, so its vertices shift right
						// by 2 * kerning * charScale.
						vertex.position.x += _settings.kerning * charScale * chrNum;

						_vertexInfo.vertex = vertex;
						_vertexInfo.colorCode = colorCode;

						verts.Add(_vertexInfo);
					}
					// The advance is applied only after all four vertices, so every corner of a
					// glyph shares the same origin.
					position.x += characterInfo.advance * charScale;
					chrNum++;
				}
			}
		}

		protected virtual int getLineMax() {
			return lineInfos.Count;
		}

		/// <summary>
		/// Computes the line origin from the anchor and pivot. lineMax here is the last line index,
		/// not the count. Example: pivot (0.5,0.5), extents (200,100), upper-left anchor (0,1)
		/// gives x = 200*(0-0.5) = -100 and y = 50 - spacing*lineNum - fontSize plus the ascent
		/// correction. A middle anchor uses lineMax*0.5 to centre the block vertically, and
		/// anchor.x 0.5 subtracts half the line width.
		/// </summary>
		protected virtual Vector3 getStartPosition(float stringWidth, TextGenerationSettings settings, int lineNum, int lineMax, float charScale) {
			if (settings.font == null) {
				return Vector3.zero;
			}
			Vector3 position = new Vector3(X_POSITION_OFFSET, Y_POSITION_OFFSET, 0f);
			Vector2 pivot = settings.pivot;
			Vector2 extents = settings.generationExtents;
			// The spacing includes ruby room through getActualLineHeight, so any ruby in the text
			// spreads all lines apart.
			float spacing = settings.lineSpacing * (getActualLineHeight() * charScale);
			float fontSize = settings.font.fontSize * charScale;

			Vector2 anchorPos = getAnchorPos();
			// 文字表示基準位置 
			position.x = extents.x * (anchorPos.x - pivot.x) - stringWidth * anchorPos.x;
			position.y = extents.y * (anchorPos.y - pivot.y) + spacing * (lineMax * (1 - anchorPos.y) - lineNum) - fontSize * anchorPos.y + (settings.font.fontSize - (settings.font.ascent + 1)) * (charScale);
			return position;
		}

		protected abstract Vector2 getAnchorPos();

		/// <summary>
		/// Adds the ruby band to the line height when any ruby exists. For example, lineHeight 40
		/// and rubyScale 0.5 give 60. The result is truncated to int and does not depend on whether
		/// a given line has ruby.
		/// </summary>
		public int getActualLineHeight() {
			if (_settings.textGenerationSettings.font == null) {
				return 0;
			}
			int lineHeight = _settings.textGenerationSettings.font.lineHeight;
			if (_settings.rubyLength != 0) {
				lineHeight += (int)(_settings.rubyScale * lineHeight);
			}
			return lineHeight;
		}

		/// <summary>
		/// Setting Length to 0 empties the builder but keeps its buffer. A null builder is ignored.
		/// </summary>
		protected void clearStringBuilder(StringBuilder builder) {
			if (builder == null) {
				return;
			}
			builder.Length = 0;
		}
	}

	//--------------------------------------------------------------

	private class CustomTextCache : AbstractTextCache {
		private List<LineInfo> _lineInfos = new List<LineInfo>(256);
		public override List<LineInfo> lineInfos {
			get { return _lineInfos; }
		}

		private List<VertexInfo> _verts = new List<VertexInfo>(1024);
		public override List<VertexInfo> verts {
			get { return _verts; }
		}

		// 作成中の一行の情報
		LineInfo _tempLineInfo = default(LineInfo);
		/// <summary>
		/// During analysisString, rubyHyphenation fills these with string indices. mapRubyToGlyphs
		/// then overwrites them with glyph indices. The 64 entries match RubyText's cap on
		/// rubyLength.
		/// </summary>
		int[] _actualRubyStart = new int[64];
		public int[] actualRubyStart {
			get { return _actualRubyStart; }
		}

		int[] _actualRubyEnd = new int[64];
		public int[] actualRubyEnd {
			get { return _actualRubyEnd; }
		}

		/// <summary>
		/// Best-fit bounds on scaleFactor, set by createDispLines. A larger factor means smaller
		/// glyphs, so _minScale, from resizeTextMinSize, is the upper bound. For example, fontSize
		/// 32 with min 16 and max 64 allows 0.5 to 2.
		/// </summary>
		float _minScale = 1f;
		float _maxScale = 1f;

		// --------------------------------------------------------------
		// 外部参照用

		public float getPreferredWidth(string inputText, CustomTextGenerationSetting settings) {
			if (settings.textGenerationSettings.font == null) {
				return 0;
			}
			setTextSettings(settings, true);

			float resultWidth = 0;

			float charScale = MathUtility.safeDivide(1f, settings.textGenerationSettings.scaleFactor, 1f);
			float kerning = settings.kerning * charScale;

			string[] hardBreakStrings = inputText.Split('\n');
			for (int line = 0; line < hardBreakStrings.Length; line++) {
				float tempWidth = 0;
				string lineStr = hardBreakStrings[line];
				for (int chr = 0; chr < lineStr.Length; chr++) {

					CharacterInfo characterInfo;
					if (!settings.textGenerationSettings.font.GetCharacterInfo(lineStr[chr], out characterInfo)) {
						continue;
					}
					float advance1Str = characterInfo.advance * charScale;
					tempWidth += advance1Str + kerning; // 1 chr の横幅
				}
				tempWidth -= kerning;
				// 横幅で一番広いものを取得 
				if (resultWidth < tempWidth) {
					resultWidth = tempWidth;
				}
			}
			return resultWidth;
		}

		/// <summary>
		/// Runs the full wrapping analysis so the line count matches the layout. This clears the
		/// lists shared with createDispLines, which OnPopulateMesh always reruns before reading
		/// them. Example: 3 lines, spacing 40, fontSize 32, charScale 1 gives 40*2 + 32 = 112, plus
		/// the ruby band and buffer.
		/// </summary>
		public float getPreferredHeight(string inputText, CustomTextGenerationSetting settings) {
			if (settings.textGenerationSettings.font == null) {
				return 0;
			}
			setTextSettings(settings, true);

			_lineInfos.Clear();
			_verts.Clear();

			analysisString(inputText);

			// 高さは最後の行を除けば LineHeight * 行数で算出できる 
			float charScale = MathUtility.safeDivide(1f, settings.textGenerationSettings.scaleFactor, 1f);
			float spacing = Mathf.Abs(settings.textGenerationSettings.lineSpacing) * (getActualLineHeight() * charScale);
			float resultHeight = spacing * Mathf.Max(_lineInfos.Count - 1, 0) + settings.textGenerationSettings.font.fontSize * charScale;
			if (_settings.rubyLength != 0) {
				resultHeight += _settings.rubyScale * settings.textGenerationSettings.font.fontSize * charScale;
			}
			return resultHeight + PREFERRED_SIZE_BUFFER;
		}

		// --------------------------------------------------------------

		public override float createDispLines(string inputText, CustomTextGenerationSetting settings) {
			setTextSettings(settings, true);

			var tSettings = settings.textGenerationSettings;
			if (tSettings.font == null) {
				return 1f;
			}

			_minScale = MathUtility.safeDivide((float)tSettings.font.fontSize, (float)tSettings.resizeTextMinSize, float.MaxValue);
			_maxScale = MathUtility.safeDivide((float)tSettings.font.fontSize, (float)tSettings.resizeTextMaxSize, 0f);

			_lineInfos.Clear();
			_verts.Clear();

			analysisString(inputText);

			generateVertex(inputText);

			mapRubyToGlyphs(inputText);

			return _settings.textGenerationSettings.scaleFactor;
		}

		/// <summary>
		/// Walks the string in units chosen by hyphenation: a single character, a whole ruby base,
		/// or a space run plus the following word. Each unit's width arrives in tmpWidth, with
		/// index moved to the unit's last character. If the unit does not fit, the current line
		/// closes just before it and the unit starts the next line. A newline or the last character
		/// also closes the line.
		/// </summary>
		protected override void analysisString(string dispString) {
			Font font = _settings.textGenerationSettings.font;
			if (font == null) {
				return;
			}
			float kerning = _settings.kerning;

			// This chrCount is passed as hyphenation's rubyNum; it counts rubies consumed, not
			// characters.
			int chrCount = 0;
			float tmpWidth = 0;
			float totalWidthForEachLine = 0;
			char str;
			CharacterInfo chrInfo;
			float spaceWidth = 0f;
			// Space width is used to remove leading spaces from the width of a line that starts
			// after a wrap.
			if (font.GetCharacterInfo(BLANK_CHAR, out chrInfo)) {
				spaceWidth = chrInfo.advance;
			}
			// 文字列の analysis ＆マッピング 
			_tempLineInfo.startIndex = 0;
			for (int index = 0; index < dispString.Length; index++) {
				str = dispString[index];
				if (font.GetCharacterInfo(str, out chrInfo)) {
					int oldIndex = index;
					int spaceCount;
					int oldChrCount = chrCount;
					HYPHNATION_TYPE type = hyphenation(dispString, totalWidthForEachLine, ref index, ref chrCount, ref tmpWidth, out spaceCount);

					// The check happens before the unit's width is added, so a unit that overflows
					// moves whole onto the next line instead of splitting.
					if (isWrapHorizontal(totalWidthForEachLine, tmpWidth)) {
						_tempLineInfo.endIndex = oldIndex - 1;
						// Each unit added kerning plus its width, so one kerning is removed for
						// the trailing gap.
						_tempLineInfo.width = totalWidthForEachLine - kerning;
						_lineInfos.Add(_tempLineInfo);

						//ハイフネーションしてたら更に文字を戻す。
						if (type == HYPHNATION_TYPE.SPACE) {
							// When a wrap falls on a space run, the new line starts after the
							// leading spaces, and ruby indices recorded for this step are moved
							// back by the same count.
							oldIndex += spaceCount;
							// For example, two leading spaces of width 8 remove 16 from the unit's
							// width. Their kerning stays in.
							tmpWidth -= spaceWidth * spaceCount;
							for (int i = oldChrCount; i < chrCount; i++) {
								_actualRubyStart[i] -= spaceCount;
								_actualRubyEnd[i] -= spaceCount;
							}
						}
						totalWidthForEachLine = 0;

						_tempLineInfo.startIndex = oldIndex; //入ってくる行の開始ポイント
					}
					// Example: kerning 2 and two units of width 10 give a running total of 12,
					// then 24. The stored width is 24 - 2 = 22.
					totalWidthForEachLine += (kerning + tmpWidth);
					tmpWidth = 0;
				}
				// '\n'が流れてない ＋ 文字が一文字以上ある (index はゼロオリジンだから -1) 
				if (str != '\n' && index < dispString.Length - 1) {
					continue;
				}

				totalWidthForEachLine += tmpWidth;
				_tempLineInfo.width = totalWidthForEachLine - kerning;
				// The newline character itself is part of the closed line's range.
				_tempLineInfo.endIndex = Mathf.Min(index, dispString.Length - 1);

				_lineInfos.Add(_tempLineInfo);
				// A NUL character ends the analysis; characters after it get no line.
				if (str == '\0') {
					break;
				}

				tmpWidth = 0;
				totalWidthForEachLine = 0;
				_tempLineInfo.startIndex = index + 1;
			}
		}

		/// <summary>
		/// 枝分かれが多くて読みにくいのはご容赦を…
		/// </summary>
		protected HYPHNATION_TYPE hyphenation(string dispString, float lineWidth, ref int chrCount, ref int rubyNum, ref float tmpWidth, out int hyphnationParam) {
			Font font = _settings.textGenerationSettings.font;
			char str = dispString[chrCount];
			hyphnationParam = 0;

			// 現在処理範囲内の ruby は先に処理する
			if (isRubyMain(rubyNum, chrCount)) {
				rubyHyphenation(dispString, ref chrCount, ref tmpWidth, ref rubyNum);
				return HYPHNATION_TYPE.RUBY;
			}

			CharacterInfo chrInfo;
			if (str == BLANK_CHAR) {
				int oldCount = chrCount;
				bool isFirst = true;

				// Example: for "  ab c" from index 0, both spaces are added without a wrap check.
				// At 'a', hyphnationParam becomes 2. 'a' and 'b' are added with checks. At the
				// space at index 4, chrCount steps back to 3, and the width is four advances plus
				// three kernings.
				while (chrCount < dispString.Length) {
					str = dispString[chrCount];
					if (!font.GetCharacterInfo(str, out chrInfo)) {
						break;
					}

					// Stepping back leaves the newline for analysisString's next iteration, which
					// closes the line there.
					if (str == '\n') {
						tmpWidth -= _settings.kerning;
						chrCount--;
						return HYPHNATION_TYPE.SPACE;
					}
					if (chrCount != oldCount && !isFirst && str == BLANK_CHAR) {
						tmpWidth -= _settings.kerning;
						chrCount--;
						return HYPHNATION_TYPE.SPACE;
					}
					if (isFirst && str != BLANK_CHAR) {
						hyphnationParam = chrCount - oldCount;
						isFirst = false;
					}

					if (isRubyMain(rubyNum, chrCount)) {
						rubyHyphenation(dispString, ref chrCount, ref tmpWidth, ref rubyNum);
						// A ruby base inside the word is measured whole; if the word then
						// overflows, the loop stops at the base's last character.
						if (isWrapHorizontal(lineWidth, tmpWidth)) {
							break;
						}
					}
					else {
						tmpWidth += (chrInfo.advance + _settings.kerning);
						// Leading spaces are never wrap-checked. A word character that overflows
						// stays included in the unit, and chrCount remains on it.
						if (!isFirst && isWrapHorizontal(lineWidth, tmpWidth - _settings.kerning)) {
							break;
						}
					}
					chrCount++;
				}
				tmpWidth -= _settings.kerning;
				return HYPHNATION_TYPE.SPACE;
			}

			if (str == '\n' || !font.GetCharacterInfo(str, out chrInfo)) { // 改行コードの処理 
				tmpWidth = 0;
			}
			else {
				tmpWidth = chrInfo.advance;
			}

			return HYPHNATION_TYPE.NONE;
		}

		/// <summary>
		/// Adds advance + kerning for each character until rubyEndIndex[rubyNum]. It then records
		/// that ruby's string range, moves rubyNum on and leaves chrCount on the base's last
		/// character. A newline or glyphless character stops it early without moving rubyNum.
		/// </summary>
		private void rubyHyphenation(string dispString, ref int chrCount, ref float tmpWidth, ref int rubyNum) {
			Font font = _settings.textGenerationSettings.font;
			while (chrCount < dispString.Length) {
				CharacterInfo chrInfo;
				char str = dispString[chrCount];
				if (str == '\n' || !font.GetCharacterInfo(str, out chrInfo)) { // 改行コードの処理 
					break;
				}
				tmpWidth += (chrInfo.advance + _settings.kerning);

				// ルビ終了地点が来たら文字数計算終了 
				if (chrCount == _settings.rubyEndIndex[rubyNum]) {
					_actualRubyStart[rubyNum] = _settings.rubyStartIndex[rubyNum];
					_actualRubyEnd[rubyNum] = _settings.rubyEndIndex[rubyNum];
					rubyNum++;
					tmpWidth -= _settings.kerning; // 最後は kerning 含めない 
					return; // 終了 
				}
				chrCount++;
			}
		}

		// Converts ruby character indices into glyph indices in the order generateVertex emits
		// them. A ruby starts at its first emitted glyph; one whose last glyph was not emitted
		// gets the glyph count.
		private void mapRubyToGlyphs(string dispText) {
			Font font = _settings.textGenerationSettings.font;
			if (font == null) {
				return;
			}
			// Never reads past the 64-entry arrays even if rubyLength were larger.
			int rubyCount = Mathf.Min(_settings.rubyLength, _actualRubyStart.Length);
			int glyphCount = _verts.Count / VERTEXNUM;
			for (int r = 0; r < rubyCount; r++) {
				// glyphCount marks a ruby whose glyphs were not emitted. OnPopulateMesh's range
				// check stops at such an entry.
				_actualRubyStart[r] = glyphCount;
				_actualRubyEnd[r] = glyphCount;
			}
			int glyph = 0;
			int lineMax = getLineMax();
			for (int line = 0; line < lineMax; line++) {
				for (int chr = _lineInfos[line].startIndex; chr <= _lineInfos[line].endIndex; chr++) {
					CharacterInfo chrInfo;
					if (!font.GetCharacterInfo(dispText[chr], out chrInfo)) {
						continue;
					}
					for (int r = 0; r < rubyCount; r++) {
						// A start is set once, at the first emitted glyph at or after the ruby's
						// start character. If that character has no glyph, the next emitted glyph
						// becomes the start.
						if (_actualRubyStart[r] == glyphCount && _settings.rubyStartIndex[r] <= chr) {
							_actualRubyStart[r] = glyph;
						}
						// The end is set only when the exact end character is emitted. A base past
						// the truncated lines keeps glyphCount.
						if (_settings.rubyEndIndex[r] == chr) {
							_actualRubyEnd[r] = glyph;
						}
					}
					glyph++;
				}
			}
		}

		/// <summary>
		/// True when the index lies within the inclusive base range of ruby rubyNum. Only the next
		/// unconsumed ruby is checked, which relies on readRuby recording rubies in string order.
		/// </summary>
		bool isRubyMain(int rubyNum, int totalChrCount) {
			return rubyNum < _settings.rubyLength && _settings.rubyStartIndex[rubyNum] <= totalChrCount && !(totalChrCount > _settings.rubyEndIndex[rubyNum]);
		}

		/// <summary>
		/// Decides whether a unit of width charWidth would overflow a line of width stringWidth.
		/// With best fit, it first grows the scale factor. While that stays below _minScale, the
		/// text shrinks instead of wrapping. Widths are unscaled, so the limit is extents.x *
		/// scaleFactor; for example, 200 at 1.5 allows 300 units.
		/// </summary>
		bool isWrapHorizontal(float stringWidth, float charWidth) {
			TextGenerationSettings settings = _settings.textGenerationSettings;
			if (settings.font == null) {
				return false;
			}
			// 折り返しをしない 
			if (settings.horizontalOverflow != HorizontalWrapMode.Wrap) {
				return false;
			}

			if (settings.resizeTextForBestFit) {
				calcCharScale(stringWidth + charWidth, _lineInfos.Count);
				if (_minScale > settings.scaleFactor) {
					return false;
				}
			}
			if (stringWidth + charWidth <= settings.generationExtents.x * settings.scaleFactor) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Scale needed for width, and with vertical truncation also for height; the larger one is
		/// used, clamped to the best-fit bounds. The factor only rises during one analysis.
		/// Example: width 300 in extents 200 gives 1.5; if the current factor is 1, it becomes 1.5.
		/// </summary>
		protected void calcCharScale(float stringWidth, int lineNum) {
			TextGenerationSettings settings = _settings.textGenerationSettings;
			if (settings.font == null) {
				return;
			}
			// 以下の条件のときに文字をリサイズして収める 
			if (!settings.resizeTextForBestFit) {
				return;
			}

			float xScale = MathUtility.safeDivide(stringWidth, settings.generationExtents.x, settings.generationExtents.x);
			// 矩形サイズを超えているかどうかで判断する 
			if (settings.verticalOverflow == VerticalWrapMode.Truncate) {
				float yScale = MathUtility.safeDivide((float)((lineNum + 1) * getActualLineHeight()), settings.generationExtents.y, settings.generationExtents.y);
				xScale = Mathf.Max(xScale, yScale);
			}
			xScale = Mathf.Clamp(xScale, _maxScale, _minScale);
			setScaleFactor(Mathf.Max(settings.scaleFactor, xScale));
		}

		/// <summary>
		/// Under Truncate, counts the lines whose tops fit in the unscaled height. Example:
		/// extents.y 100, scale 1, fontSize 32, spacing 40 gives floor(68.1 / 40) + 1 = 2 lines,
		/// even if more were analysed.
		/// </summary>
		protected override int getLineMax() {
			TextGenerationSettings settings = _settings.textGenerationSettings;
			if (settings.font == null) {
				return 0;
			}
			int lineMax = _lineInfos.Count;
			float height = settings.generationExtents.y * settings.scaleFactor;
			if (settings.verticalOverflow == VerticalWrapMode.Truncate) {
				float spacing = Mathf.Abs(settings.lineSpacing) * getActualLineHeight();
				int height2 = Mathf.FloorToInt(MathUtility.safeDivide((height - settings.font.fontSize) + PREFERRED_SIZE_BUFFER, spacing, 1f)) + 1;
				lineMax = Mathf.Clamp(lineMax, 0, height2);
			}
			return lineMax;
		}

		/// <summary>
		/// Maps the nine TextAnchor values to 0, 0.5 or 1 on each axis, with y 1 at the top.
		/// </summary>
		protected override Vector2 getAnchorPos() {
			Vector2 anchorPos = Vector2.zero;
			switch (_settings.textGenerationSettings.textAnchor) {
				case TextAnchor.UpperLeft:
					anchorPos.x = ANCHOR_MIN;
					anchorPos.y = ANCHOR_MAX;
					break;
				case TextAnchor.MiddleLeft:
					anchorPos.x = ANCHOR_MIN;
					anchorPos.y = ANCHOR_CENTER;
					break;
				case TextAnchor.LowerLeft:
					anchorPos.x = ANCHOR_MIN;
					anchorPos.y = ANCHOR_MIN;
					break;
				case TextAnchor.UpperCenter:
					anchorPos.x = ANCHOR_CENTER;
					anchorPos.y = ANCHOR_MAX;
					break;
				case TextAnchor.MiddleCenter:
					anchorPos.x = ANCHOR_CENTER;
					anchorPos.y = ANCHOR_CENTER;
					break;
				case TextAnchor.LowerCenter:
					anchorPos.x = ANCHOR_CENTER;
					anchorPos.y = ANCHOR_MIN;
					break;
				case TextAnchor.UpperRight:
					anchorPos.x = ANCHOR_MAX;
					anchorPos.y = ANCHOR_MAX;
					break;
				case TextAnchor.MiddleRight:
					anchorPos.x = ANCHOR_MAX;
					anchorPos.y = ANCHOR_CENTER;
					break;
				case TextAnchor.LowerRight:
					anchorPos.x = ANCHOR_MAX;
					anchorPos.y = ANCHOR_MIN;
					break;
			}
			return anchorPos;
		}

		/// <summary>
		/// Moves lines down by the ruby band times anchor.y. Upper anchors shift the full band,
		/// middle anchors half and lower anchors none. For example, fontSize 32 with rubyScale 0.5
		/// shifts upper-anchored text down 16.
		/// </summary>
		protected override Vector3 getStartPosition(float stringWidth, TextGenerationSettings settings, int lineNum, int lineMax, float charScale) {
			if (settings.font == null) {
				return Vector3.zero;
			}
			Vector3 position = base.getStartPosition(stringWidth, settings, lineNum, lineMax, charScale);
			float fontSize = settings.font.fontSize * charScale;
			// ルビが含まれると行数が省かれてしまう現象を回避 
			Vector2 anchorPos = getAnchorPos();
			if (_settings.rubyLength > 0) {
				position.y -= _settings.rubyScale * fontSize * anchorPos.y;
			}
			return position;
		}
	}

	//--------------------------------------------------------------
	private class RubyTextCache : AbstractTextCache {
		/// <summary>
		/// getAnchorPos always returns this centre anchor, so the settings' textAnchor does not
		/// affect ruby placement.
		/// </summary>
		Vector2 ANCHOR_POSITION = Vector2.one * uGUITextCustom.ANCHOR_CENTER;

		// 作成した各行の情報と各行の情報の参照用クラス 
		private List<LineInfo> _lineInfos = new List<LineInfo>(256);
		public override List<LineInfo> lineInfos {
			get { return _lineInfos; }
		}
		private List<VertexInfo> _verts = new List<VertexInfo>(1024);
		public override List<VertexInfo> verts {
			get { return _verts; }
		}

		// 作成中の一行の情報
		LineInfo _tempLineInfo = default(LineInfo);

		public override float createDispLines(string inputText, CustomTextGenerationSetting settings) {
			setTextSettings(settings, false);

			_lineInfos.Clear();
			_verts.Clear();

			analysisString(inputText);

			generateVertex(inputText);

			return _settings.textGenerationSettings.scaleFactor;
		}

		/// <summary>
		/// Sums kerning + advance over the string and adds a line entry at each newline and at the
		/// last character. tmpWidth stays 0, so for two glyphs of advance 10 with kerning 2 the
		/// width is 24 - 2 = 22.
		/// </summary>
		protected override void analysisString(string dispString) {
			Font font = _settings.textGenerationSettings.font;
			if (font == null) {
				return;
			}
			float kerning = _settings.kerning;

			float tmpWidth = 0;
			_tempLineInfo.startIndex = 0;
			float totalWidthForEachLine = 0;
			char str;
			CharacterInfo chrInfo;
			float spaceWidth = 0f;
			if (font.GetCharacterInfo(BLANK_CHAR, out chrInfo)) {
				spaceWidth = chrInfo.advance;
			}
			// 文字列の analysis ＆マッピング 
			_tempLineInfo.startIndex = 0;
			for (int index = 0; index < dispString.Length; index++) {
				str = dispString[index];
				if (font.GetCharacterInfo(str, out chrInfo)) {
					totalWidthForEachLine += (kerning + chrInfo.advance);
				}
				// '\n'が流れてない ＋ 文字が一文字以上ある (index はゼロオリジンだから -1) 
				if (str != '\n' && index < dispString.Length - 1) {
					continue;
				}

				totalWidthForEachLine += tmpWidth;
				_tempLineInfo.width = totalWidthForEachLine - kerning;
				_tempLineInfo.endIndex = Mathf.Min(index, dispString.Length - 1);

				_lineInfos.Add(_tempLineInfo);
			}
		}

		protected override Vector2 getAnchorPos() {
			return ANCHOR_POSITION;
		}
	}

	//--------------------------------------------------------------
	// ルビ用のテキスト情報
	[Serializable]
	private class RubyText {
		/// <summary>
		/// 6 is the length of "&lt;ruby=" and 7 the length of "&lt;/ruby&gt;"; they turn group
		/// positions into tag positions.
		/// </summary>
		const int PREFIX_RUBY_TAG = 6;
		const int POSTFIX_RUBY_TAG = 7;
		const int RUBY_MAX_COUNT = 64;
		const string EXTRACT_RUBY_EXP = @"<ruby=(?<ruby>(.*?))>{1}(?<base>(.*?))(</ruby>){1}?";

		private int _length;

		private int[] _baseStartIndex = new int[RUBY_MAX_COUNT];
		public int[] baseStartIndex {
			get { return _baseStartIndex; }
		}

		char[] _baseStartChar = new char[RUBY_MAX_COUNT];

		private int[] _baseEndIndex = new int[RUBY_MAX_COUNT];
		public int[] baseEndIndex {
			get { return _baseEndIndex; }
		}

		[SerializeField]
		private float _yoffset = 0f;


		private string[] _text = new string[RUBY_MAX_COUNT];
		public string[] text {
			get { return _text; }
		}

		public int length {
			get { return _length; }
		}

		[SerializeField]
		private float _scale = 0.5f;
		public float scale {
			get { return _scale; }
			set { _scale = value; }
		}

		/// <summary>
		/// The ruby text ends at the first '&gt;' and the base at the first closing tag, so tags
		/// cannot nest.
		/// </summary>
		private static readonly Regex RUBY_REGEX = new Regex(@"<ruby=(?<ruby>(.*?))>{1}(?<base>(.*?))(</ruby>){1}?");

		/// <summary>
		/// Matches beyond 64 are still stripped from the text but get no entry.
		/// </summary>
		public void init(int size) {
			if (size > RUBY_MAX_COUNT) {
				size = RUBY_MAX_COUNT;
			}
			_length = size;
		}

		/// <summary>
		/// Example: "q&lt;ruby=xy&gt;AB&lt;/ruby&gt;z" has its ruby group at 7, so the text before
		/// the tag is "q". "AB" is appended with base range 1..2. tempIndex becomes 10 + 2 + 7 =
		/// 19, and the result is "qABz" with text[0] "xy".
		/// </summary>
		public string readRuby(string inputText) {
			var regateResults = RUBY_REGEX.Matches(inputText);

			init(regateResults.Count);
			if (regateResults.Count <= 0) {
				return inputText;
			}
			// <ruby=>xxxx<ruby> の頭部分の文字列追加 
			string resultText = inputText.Substring(0, regateResults[0].Groups["ruby"].Index - PREFIX_RUBY_TAG);
			int tempIndex = 0;
			for (int i = 0; i < regateResults.Count; i++) {
				int baseTextStartIndex = regateResults[i].Groups["base"].Index;
				int baseTextLength = regateResults[i].Groups["base"].Length;
				if (i < _length) {
					_text[i] = regateResults[i].Groups["ruby"].Value;
					_baseStartIndex[i] = resultText.Length;
					_baseStartChar[i] = regateResults[i].Groups["base"].Value[0];
				}
				resultText += inputText.Substring(baseTextStartIndex, baseTextLength);
				if (i < _length) {
					_baseEndIndex[i] = resultText.Length - 1;
				}
				tempIndex = baseTextStartIndex + baseTextLength + POSTFIX_RUBY_TAG;
				if (i + 1 < regateResults.Count) {
					int nextRubyStart = regateResults[i + 1].Groups["ruby"].Index - PREFIX_RUBY_TAG;
					resultText += inputText.Substring(tempIndex, nextRubyStart - tempIndex);
				}
			}
			resultText += inputText.Substring(tempIndex);

			return resultText;
		}


		const float DEFAULT_OFFSET_Y = 0.3f;


		// 標準割り付け用の原点を返す 
		public Vector2 calcPivot(Vector2 rect, float fontScale, Vector3 startPosition, Vector3 endPosition, int rubyIndex, Font font) {
			if (font == null) {
				return Vector2.zero;
			}
			CharacterInfo characterInfo;
			if (!font.GetCharacterInfo(_baseStartChar[rubyIndex], out characterInfo)) {
				return Vector2.zero;
			}

			// 行頭の文字から、先頭に表示できる一番上の文字が上に何マスあるかを算出し、上にはみ出した分を下に戻すようにしている
			Vector2 result = Vector2.zero;
			float topPos = startPosition.y - (characterInfo.maxY * fontScale) + (font.ascent * fontScale);
			float lengthCalcrateRuby = font.fontSize * fontScale;
			float centerOfBase = (endPosition.x + startPosition.x) * ANCHOR_CENTER;
			result.x = MathUtility.safeDivide((rect.x * ANCHOR_CENTER) - centerOfBase, rect.x, ANCHOR_CENTER);
			result.y = MathUtility.safeDivide((rect.y * ANCHOR_CENTER) - topPos - (lengthCalcrateRuby * DEFAULT_OFFSET_Y) - (_yoffset * fontScale), rect.y, 0f);

			return result;
		}
	}

	/// <summary>
	/// A vertex plus the code taken from the glyph bearing; addCharacterVertex writes the code to
	/// uv1.y.
	/// </summary>
	public struct VertexInfo {
		public UIVertex vertex;
		public int colorCode;
	}

	//--------------------------------------------------------------
	public struct CustomTextGenerationSetting {
		public TextGenerationSettings textGenerationSettings;
		// 文字間隔
		public float kerning;

		/// <summary>
		///  ルビを参照するための情報ルビの数 
		/// </summary>
		public int rubyLength;

		/// <summary>
		///  ルビのスケール値 
		/// </summary>
		public float rubyScale;

		/// <summary>
		/// ルビ情報ルビの開始位置 
		/// </summary>
		public int[] rubyStartIndex;

		/// <summary>
		///ルビ情報 ルビの終了位置 
		/// </summary>
		public int[] rubyEndIndex;
	}

	/// <summary>
	/// Only SPACE changes how analysisString starts the next line.
	/// </summary>
	private enum HYPHNATION_TYPE {
		NONE = 0,
		RUBY = 1,
		SPACE = 2
	}


	const float CEILING = 0.49f;
	const float IDENTIFIER = 0.51f;
	const float GAMMA = 0.45f;

	/// <summary>
	/// OnPopulateMesh clamps the thickness fields into these ranges on every rebuild.
	/// </summary>
	const float MAIN_THICKNESS_MIN = 0.5f;
	const float MAIN_THICKNESS_MAX = 1.5f;
	const float OUT_THICKNESS_MIN = 0f;
	const float OUT_THICKNESS_MAX = 1f;

	// 以下は preferredWidth , preferredHeight に使用される (文字表示崩れバグ対策)
	// 使用しているフォント、FontSize で若干表示崩れが起こるため、余白マージンとして使用
	const float PREFERRED_SIZE_BUFFER = 0.1f;

	// アンカーの最低最大値
	const float ANCHOR_MIN = 0f;
	const float ANCHOR_CENTER = 0.5f;
	const float ANCHOR_MAX = 1f;

	/// <summary>
	/// Each glyph owns four consecutive entries in verts, so glyph g starts at g * 4.
	/// </summary>
	const int VERTEXNUM = 4;
	const int DEFAULT_LETTER_SIZE = 256;
	const int DEFAULT_RUBY_SIZE = 32;
	const int DEFAULT_WORD_SIZE = 16;

	/// <summary>
	/// Only this character starts a SPACE unit for wrapping.
	/// </summary>
	const char BLANK_CHAR = ' ';

	const float X_POSITION_OFFSET = 0f;
	const float Y_POSITION_OFFSET = 0f;

	const float OUTLINE_STRENGTH = 0.5f;

	/// <summary>
	/// setSystemFont and Awake add Outline components until this many exist.
	/// </summary>
	const int ADDED_OUTLINE_COMPONENT_NUM = 2;

	[SerializeField]
	float _kerning = 0f;

	[SerializeField, Range(0.5f, 1.5f)]
	float _mainThickness = 1f;

	[SerializeField]
	Color _outlineColor = new Color(0f, 0f, 0f);

	[SerializeField]
	OUTLINE_TYPE _outlineType;

	[SerializeField, Range(0f, 1f)]
	float _outlineThickness = 0f;

	[SerializeField]
	RubyText _rubyText = new RubyText();

	/// <summary>
	/// Both caches are reused on every rebuild. The ruby cache's verts are copied to the mesh
	/// before its next createDispLines clears them.
	/// </summary>
	CustomTextCache _textCache = new CustomTextCache();
	RubyTextCache _rubyCache = new RubyTextCache();

	/// <summary>
	/// The stripped string is shared by OnPopulateMesh and both preferred-size getters; readRuby
	/// reruns only when the text hash differs.
	/// </summary>
	int _prevTextHash = 0;
	string _mainString = string.Empty;

	public enum OUTLINE_TYPE {
		NONE = 0,
		// アウトラインテキスト
		OUTLINE = 1
	}

	public float mainThickness {
		get { return _mainThickness; }
		set { _mainThickness = value; }
	}

	public override float preferredWidth {
		get { return getPreferredWidth(); }
	}

	public override float preferredHeight {
		get { return getPreferredHeight(); }
	}

	// --------------------
	public void setSystemFont(Font font) {
		if (font != null) {
			this.font = font;
			material = null;
			if (_outlineType == OUTLINE_TYPE.OUTLINE) {
				Outline[] outline = gameObject.GetComponents<Outline>();
				if (outline != null) {
					Color c = _outlineColor;
					c.a *= OUTLINE_STRENGTH;
					for (int i = 0; i < (ADDED_OUTLINE_COMPONENT_NUM - outline.Length); i++) {
						Outline outlineComponent = gameObject.AddComponent<Outline>();
						outlineComponent.effectColor = c;
					}
				}
			}
		}
	}

	//--------------------
	protected override void Awake() {
		// Outside play mode, the locale font, the fontSize default and the scale snapshot are all
		// skipped.
		if (!Application.isPlaying) {
			return;
		}

		// ゲーム内処理
		LocaleManager localeManager = LocaleManager.getInstance();
		Font localeFont = localeManager.font;

		if (localeFont != null) {
			font = localeFont;
			material = null;
			if (_outlineType == OUTLINE_TYPE.OUTLINE) {
				Outline[] outline = gameObject.GetComponents<Outline>();
				if (outline != null) {
					Color c = _outlineColor;
					c.a *= OUTLINE_STRENGTH;
					for (int i = 0; i < (ADDED_OUTLINE_COMPONENT_NUM - outline.Length); i++) {
						Outline outlineComponent = gameObject.AddComponent<Outline>();
						outlineComponent.effectColor = c;
					}
				}
			}
		}

		base.Awake();

		// フォントサイズが入っていない場合は、フォントから取得する 
		if (font != null) {
			if (fontSize == 0) {
				// A font size of 0 falls back to the font's line height.
				fontSize = font.lineHeight;
			}
		}
		// This is the baseline for Update's change check.
		_oldLossyScale = rectTransform.lossyScale;
	}

	Vector3 _oldLossyScale = Vector3.one;

	/// <summary>
	/// The mesh bakes an inverse of rotation and lossy scale into normal and tangent in
	/// addCharacterVertex, so a scale change needs a rebuild.
	/// </summary>
	void Update() {
		// 高速化の為、スケール変更時以外更新しない
		Vector3 lossyScale = rectTransform.lossyScale;
		if (_oldLossyScale != lossyScale) {
			SetVerticesDirty();
			_oldLossyScale = lossyScale;
		}
	}

	Matrix4x4 _matrix = Matrix4x4.identity;

	//--------------------------------------------------------------

	protected override void OnPopulateMesh(VertexHelper toFill) {
		// Dynamic fonts and a missing font use the base Text mesh; only non-dynamic fonts go
		// through the custom layout.
		if (font == null || font.dynamic) {
			base.OnPopulateMesh(toFill);
			return;
		}
		if (canvas == null || base.rectTransform == null) {
			return;
		}
		m_DisableFontTextureRebuiltCallback = true;

		// --------------------
		_mainThickness = Mathf.Clamp(_mainThickness, MAIN_THICKNESS_MIN, MAIN_THICKNESS_MAX);

		_outlineThickness = Mathf.Clamp(_outlineThickness, OUT_THICKNESS_MIN, OUT_THICKNESS_MAX);

		// 文字列が変更された場合は Ruby 情報を更新する 
		int textHash = text.GetHashCode();
		if (_prevTextHash != textHash) {
			_mainString = _rubyText.readRuby(text);
			_prevTextHash = textHash;
		}

		Vector2 size = rectTransform.rect.size;
		CustomTextGenerationSetting mainTextSetting = getSettings(size);
		// Writing the returned factor back lets mainTextCharScale and the ruby settings use the
		// final best-fit scale.
		mainTextSetting.textGenerationSettings.scaleFactor = _textCache.createDispLines(_mainString, mainTextSetting);

		toFill.Clear();
		// Main glyphs are added first, so ruby quads follow all main quads in the mesh.
		addCharacterVertex(_textCache.verts, toFill);

		if (_rubyText != null && _rubyText.length >= 0) {
			// Example: main scale factor 2 gives charScale 0.5; ruby scale 0.5 gives ruby
			// charScale 0.25, so the ruby scale factor is 4.
			float mainTextCharScale = MathUtility.safeDivide(1f, mainTextSetting.textGenerationSettings.scaleFactor, 1f);
			float rubyCharScale = mainTextCharScale * _rubyText.scale;
			CustomTextGenerationSetting rubyTextSetting = mainTextSetting;
			rubyTextSetting.textGenerationSettings.scaleFactor = MathUtility.safeDivide(1f, rubyCharScale, 1f);
			rubyTextSetting.textGenerationSettings.textAnchor = TextAnchor.MiddleCenter;
			rubyTextSetting.textGenerationSettings.horizontalOverflow = HorizontalWrapMode.Overflow;
			for (int i = 0; i < _rubyText.length; i++) {
				// These indices are only valid after createDispLines above, because it maps them
				// from the ruby settings to the order in which glyph vertices were emitted.
				int totalPos1 = _textCache.actualRubyStart[i];
				int totalPos2 = _textCache.actualRubyEnd[i];

				// 想定した割付終了地点が本文の計算処理長より長い場合はスルーする 
				if (totalPos2 * VERTEXNUM + 1 >= _textCache.verts.Count) {
					break;
				}

				Vector2 extents = mainTextSetting.textGenerationSettings.generationExtents;
				rubyTextSetting.textGenerationSettings.pivot
					= _rubyText.calcPivot(extents, mainTextCharScale,
					_textCache.verts[totalPos1 * VERTEXNUM].vertex.position,
					_textCache.verts[totalPos2 * VERTEXNUM + 1].vertex.position,
					i, font);

				_rubyCache.createDispLines(_rubyText.text[i], rubyTextSetting);

				addCharacterVertex(_rubyCache.verts, toFill);
			}
		}
		m_DisableFontTextureRebuiltCallback = false;
	}

	/// <summary>
	/// Starts from Text's own generation settings for the given extents, then adds best-fit limits,
	/// kerning and the live ruby tables.
	/// </summary>
	CustomTextGenerationSetting getSettings(Vector2 extents) {
		var settings = default(CustomTextGenerationSetting);

		settings.textGenerationSettings = GetGenerationSettings(extents);
		settings.textGenerationSettings.resizeTextMaxSize = resizeTextMaxSize;
		settings.textGenerationSettings.resizeTextMinSize = resizeTextMinSize;
		settings.kerning = _kerning;
		settings.rubyLength = _rubyText.length;
		settings.rubyScale = _rubyText.scale;
		settings.rubyStartIndex = _rubyText.baseStartIndex;
		settings.rubyEndIndex = _rubyText.baseEndIndex;
		return settings;
	}

	/// <summary>
	/// Copies the cached vertices into the VertexHelper and packs extra data into each vertex:
	/// outline type and colour code in uv1, thicknesses in tangent, and colour in normal. Normal
	/// and tangent go through an inverse of the rect's rotation and lossy scale, multiplied by the
	/// root canvas scale. tangent.w becomes 0 through the Vector3 to Vector4 conversion.
	/// </summary>
	void addCharacterVertex(List<VertexInfo> verts, VertexHelper toFill) {
		// 頂点設定 
		_matrix.SetTRS(Vector3.zero, rectTransform.rotation, rectTransform.lossyScale);
		_matrix = _matrix.inverse;

		float canvasScale = MathUtility.safeDivide(1f, canvas.rootCanvas.transform.lossyScale.x, 1f);
		// Divides all 16 matrix elements. With a root canvas scale of 0.5, canvasScale is 2 and
		// every element is halved.
		for (int i = 0; i < DEFAULT_WORD_SIZE; i++) {
			_matrix[i] /= canvasScale;
		}

		// The outline colour is tinted by the CanvasRenderer colour and converted to linear in
		// linear colour space.
		Color outlineColor = _outlineColor * canvasRenderer.GetColor();
		if (QualitySettings.activeColorSpace == ColorSpace.Linear) {
			outlineColor = outlineColor.linear;
		}

		int quadVertCount = 0;
		for (int i = 0; i < verts.Count; i++) {
			UIVertex vert2 = verts[i].vertex;
			vert2.color = color;
			vert2.uv1.x = (float)_outlineType;
			vert2.uv1.y = verts[i].colorCode;

			vert2.tangent.x = _mainThickness;
			switch (_outlineType) {
				case OUTLINE_TYPE.NONE: {
						vert2.normal = new Vector3(color.r, color.g, color.b);
						break;
					}
				case OUTLINE_TYPE.OUTLINE: {
						vert2.normal = new Vector3(outlineColor.r, outlineColor.g, outlineColor.b);
						vert2.tangent.y = _outlineThickness;
						break;
					}
				default: {
						vert2.normal = new Vector3(color.r, color.g, color.b);
						break;
					}
			}
			vert2.tangent.z = 1f;

			vert2.normal = _matrix.MultiplyPoint3x4(vert2.normal);
			vert2.tangent = _matrix.MultiplyPoint3x4(vert2.tangent);

			toFill.AddVert(vert2);

			quadVertCount++;
			// 四角形の設定なので VERTEXNUM で判断する。4 頂点単位で Index を設定する。
			if (quadVertCount != VERTEXNUM) {
				continue;
			}

			int arrayPosition = toFill.currentVertCount;
			toFill.AddTriangle(arrayPosition - 4, arrayPosition - 3, arrayPosition - 2);
			toFill.AddTriangle(arrayPosition - 2, arrayPosition - 1, arrayPosition - 4);
			quadVertCount = 0;
		}
	}

	/// <summary>
	/// For non-dynamic fonts, refreshes the stripped string and measures it without wrapping or
	/// ruby.
	/// </summary>
	float getPreferredWidth() {
		if (font.dynamic) {
			return base.preferredWidth;
		}

		int textHash = text.GetHashCode();
		if (_prevTextHash != textHash) {
			_mainString = _rubyText.readRuby(text);
			_prevTextHash = textHash;
		}
		Vector2 size = rectTransform.rect.size;

		// 横方向しか使わないのでゲッターと精度が変わるので注意
		return _textCache.getPreferredWidth(_mainString, getSettings(size)) + PREFERRED_SIZE_BUFFER;
	}

	/// <summary>
	/// Uses wrapped line counts from _textCache, so the result depends on the rect width and
	/// best-fit scaling.
	/// </summary>
	float getPreferredHeight() {
		if (font.dynamic) {
			return base.preferredHeight;
		}

		int textHash = text.GetHashCode();
		if (_prevTextHash != textHash) {
			_mainString = _rubyText.readRuby(text);
			_prevTextHash = textHash;
		}
		Vector2 size = rectTransform.rect.size;

		// 縦方向しか使わないのでゲッターと精度が変わるので注意
		return _textCache.getPreferredHeight(_mainString, getSettings(size)) + PREFERRED_SIZE_BUFFER;
	}
}
