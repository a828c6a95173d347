/************************************************************************************************
 *  TextControl.cs : l'interface avec le contenu du texte                                       *
 ************************************************************************************************/

namespace DorraBex
{
    using MParserLibrary;
    using TypeStream;
    using System.Collections.Generic;
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// La zone de conteneu des partties de texte
    /// </summary>
    public class TextControl : UserControl
    {
        // la longueur d'une ligne en nombre de caractères, sauf dernière ligne
        private const int MAXLINELENGTH = 30;

        // la police des caractères à l'affichage
        private System.Drawing.Font _font;

        // La couleur de la police
        private System.Drawing.Brush _brush;
        // Le pinceau de dessin
        private System.Drawing.Pen _pen;
        // Le style du point d'insertion
        private TypeStream.Style _insertionPointStyle;
        // Le style par défaut
        private TypeStream.Style _defaultStyle;

        // la liste des caractères utilisables
        private readonly char[] _chars;

        // la source de génération de nombres aléatoires
        private System.Random _random;
        // le nombre de caractères par ligne
        private int _charactersPerLine;
        // le nombre de lignes
        private int _lineCount;

        // la zone à dessiner
        private System.Drawing.Rectangle _clipping;
        // La position du point d'insertion
        private Point? _caret;

        // La ligne du point d'insertion
        private Int32 _caretLine;

        // La position dans la ligne
        private Int32? _caretOffset;

        // Les données des lignes de données
        private String[] _lines;

        // Les dimensions des lignes
        private SizeF[] _lengths;
        // Le style des caractères de la ligne
        private List<Style>[] _styles;

        // le calculateur des dimensions des lignes avant affichage
        private CharacterFontBuilder? _fontSizeBuilder;

        /// Les événements à la source de la modification du contenu de la fenêtre
        private event EventHandler<SizeF>? ScrollAdjustementEvent;

        // Les Pile par rapport au flux de données
        private SharedStream<ElixirHashType> _reader;

        // Obtient ou définit la dernière touche appuyée
        private Keys _lastPressedKey = Keys.None;

        /// <summary>
        /// L'index des éléments de la collection
        /// </summary>
        public Int32 Index { get; set; } = -1;

        // ressources
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// La construction d'une partie de texte
        /// </summary>
        /// <param name="reader"></param>
        public TextControl(SharedStream<ElixirHashType> reader)
        {
            // la fonte des caractères
            _font = new Font("Bodoni MT", 20.0f);
            // Le point d'insertion
            BackColor = Color.Wheat;
            // The marker character takes this style so it can be drawn in its own colour.
            _insertionPointStyle = new Style();
            _insertionPointStyle.ForeColor = Color.FromArgb(102, 51, 153);

            // Le style du caractère par défaut
            _defaultStyle = new Style();

            // Le calculateur de taille de caractère
            _fontSizeBuilder = new CharacterFontBuilder(_font);
            // Calcul la taille de chaque caractère suceptible d'être renoourée
            _fontSizeBuilder.InitializeSizeFont();

            _reader = reader;

            _brush = new SolidBrush(ForeColor);
            _pen = new Pen(Color.Black);


            InitializeComponent();

            _clipping = new Rectangle(0, 0, 0, 0);
            // Set before ComputeSizeAndLength, which multiplies sizes by it.
            _zoomFactor = 1f;

            // Les caractères disponibles
            List<char> list = new List<char>();
            // The printable ASCII range from space to '~', 95 characters. Since it contains no
            // '\n', splitting the joined Text gives back the generated lines unchanged.
            for (Int32 c = ' '; c <= '~'; c++)
            {
                list.Add((Char)c);
            }
            _chars = list.ToArray();

            _random = new Random();
            // The line count goes from 1 to MAXLINELENGTH inclusive.
            _lineCount = _random.Next(MAXLINELENGTH) + 1; // le nombre de lignes
            _charactersPerLine = MAXLINELENGTH; // le nombre de caractères maximum par ligne
            var(lines, styles) = CreateLines();

            // définition du texte de la fenêtre
            Text = lines.Aggregate((x, y) => $"{x}\n{y}");
            // Les lignes du texte
            _lines = Text.Split('\n');
            // Each style list has one entry per character of its line; every edit below keeps that
            // one-to-one pairing.
            _styles = styles;
            // No caret exists until focus or a click places one; a null _caretOffset means there
            // is no marker in the text.
            _caret = null;

            // Les tailles des lignes
            _lengths = new SizeF[_lines.Length];
            
            // Line sizes must be computed before the initial size is stored and before the cache
            // is built, because both read _lengths.
            ComputeSizeAndLength();

            // la mémorisation de la taille initiale du texte contenu
            _initialSize = new Size(Width, Height);

            // Initilisation du cache des images des lignes
            _imageCache = new Dictionary<int, Bitmap>();
            // Every line starts with an image, since no marker has been placed yet.
            CacheImageForAll();
        }

        /// <summary>
        /// Handlers receive Size.Empty, so they need to read the new size from the control itself.
        /// </summary>
        public event EventHandler<SizeF> ScrollAdjustement
        {
            add
            {
                ScrollAdjustementEvent += value;
            }

            remove
            {
                ScrollAdjustementEvent -= value;
            }
        }
        #region Properties

        /// <summary>
        /// Obtient les styles des caractères de chaque ligne
        /// </summary>
        public List<Style>[] Styles
        {
            get
            {
                return _styles;
            }
        }

        /// <summary>
        /// Obtient ou définit la taille initiale du texte
        /// </summary>

        Size _initialSize;

        protected Size InitialSize
        {
            get
            {
                return _initialSize;
            }
            set
            {
                _initialSize = value;
            }
        }

        /// <summary>
        /// Obtient ou définit la dernière touche appuyée sur le clavier
        /// </summary>
        public Keys LastPressedKey
        {
            get { return _lastPressedKey; }
            set { _lastPressedKey = value; }
        }
        #endregion Properties

        #region Protected
        /// <summary>
        /// Génération aléatoire de caractères
        /// </summary>
        /// <returns>Le caractère généré au hasard</returns>
        protected Tuple<char, Style> CreateChar()
        {
            // retourne aléatoirement un des caractères de _chars (entre 32 et 127)
            return Tuple.Create(_chars[_random.Next(_chars.Length)], _defaultStyle);
        }
        /// <summary>
        /// Génération aléatoire d'une ligne de texte
        /// </summary>
        /// <returns>Un tulpe avec la chaine des caractères et la liste des attributs de style pour 
        /// restituer les attributs de chaqu'un d'entre eux</returns>
        protected Tuple<String, List<Style>> CreateOneLine()
        {
            // la ligne qui contiendra la suite de caractères
            String line = String.Empty;
            // la liste des propriétés de chaque caractère
            List<Style> list = new List<Style>();
            // Each character is paired with its style in the same step, so text and style list
            // come out the same length.
            for (Int32 i = 0; i < _charactersPerLine; i++)
            {
                Tuple<char, Style> item = CreateChar();
                // un caractère aléatoire est généré dans _chars
                line += item.Item1.ToString();
                // en même temps la propriété associée à ce caractère est sauvée parallèlement
                list.Add(item.Item2);
            } // end for
            return Tuple.Create(line, list);
        }
        /// <summary>
        /// Génération aléatoire du texte
        /// </summary>
        /// <returns>Le tuple avec le texte généré aléatoirement et la liste des propriétés de chaque ligne </returns>
        protected Tuple<String[], List<Style>[]> CreateLines()
        {
            // aucune chaîne de caractère
            String[] lines = Array.Empty<String>();
            // aucune propriété pour chaque ligne.
            List<Style>[] styles = Array.Empty<List<Style>>();
            // Pour tous les blocs de texte
            for (Int32 i = 0; i < _lineCount; i++)
            {
                Tuple<String, List<Style>> line = CreateOneLine();
                // The arrays are rebuilt on every pass; there are at most MAXLINELENGTH lines.
                lines = lines.Append(line.Item1).ToArray();
                styles = styles.Append(line.Item2).ToArray();
            } // end for
            return Tuple.Create(lines, styles);
        }
        #region Les méthodes utilitaires de Form Text
        /// <summary>
        /// Mise à jour de la pile contenant la position du point d'insertion
        /// </summary>
        /// <param name="x">La coordonnée en abscisse</param>
        /// <param name="y">La coordonnée en ordonnée</param>
        protected void PushPosition(float x, float y)
        {
            // The parent is a VellarixControl or a LinesControl, which both keep the positions
            // stack that their scroll handler pops.
            if (Parent != null)
            {
                ((Parent as VellarixControl)?.PositionsStack ?? (Parent as LinesControl)!.PositionsStack).Push(new PointF(x, y));
            }
        }
        /// <summary>
        /// Mise à jour de la pile contenant la position du point d'insertion en utilisant
        /// les propriétés de ce texte
        /// </summary>
        protected void PushPosition()
        {
            if (Parent != null)
            {
                // The measured prefix needs offset + 1 characters, which includes the marker.
                if (_caretOffset.Value <= _lines[_caretLine].Length)
                {
                    // déterminer la zone qui précède celle d'insertion
                    Rectangle rect = ComputePartialLineSize(_caretLine, _caretOffset.Value + 1);
                    System.Diagnostics.Debug.WriteLine($"PushPosition : envoi de la mise du point d'insertion : {_caretOffset.Value + 1}");
                    // The position is in the parent's coordinates: the control's Left/Top plus the
                    // unzoomed offset (heights of all earlier lines plus the row inside this
                    // line), scaled by the zoom factor.
                    PushPosition(Left + (rect.Left * _zoomFactor), Top + (_lengths.Take(_caretLine).Sum(u => u.Height) + rect.Top) * _zoomFactor);
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine("PushPosition : envoi non effectué");
                }
            } // end if
        }

        /// <summary>
        /// Réatribution des limites du scrolling
        /// </summary>
        protected void RunAdjustScrolling()
        {
            if (ScrollAdjustementEvent is not null)
            {
                ScrollAdjustementEvent(this, Size.Empty);
            }
        }

        /// <summary>
        /// Supprime les points d'insertion du texte
        /// </summary>
        protected void SuppressInsertionPoint()
        {
            // Runs only when a caret offset exists and the line index is in range.
            if (_caretLine >= 0 && _caretLine < _lines.Length && _caretOffset != null && _caretOffset >= 0)
            {
                var max = _lines[_caretLine].Length;
                if (_caretOffset.Value <= _lines[_caretLine].Length)
                {
                    // mettre à jour la ligne avec l'absence de point d'insertion
                    _lines[_caretLine] = _lines[_caretLine][.._caretOffset.Value] + (_caretOffset.Value == _lines[_caretLine].Length ? "" : _lines[_caretLine][(_caretOffset.Value + 1)..]);
                    _styles[_caretLine] = _styles[_caretLine].Take(_caretOffset.Value).Concat(_styles[_caretLine].Skip(_caretOffset.Value + 1)).ToList();

                    // max is the length before removal; a remainder of 1 means the marker was the
                    // only character on the last row, e.g. 31 → 30 characters drops from 2 rows to
                    // 1, so the stored line size must be recomputed.
                    if (max % MAXLINELENGTH == 1)
                    {
                        // le premier changement s'est aussi ajustement du nombre de lignes
                        ComputeNewLineSize(_caretLine);
                    } // end if
                }
            } // end if
        }
        /// <summary>
        /// Ajoute des points d'insertion du texte
        /// </summary>
        protected void AddInsertionPoint()
        {
            if (_caretLine >= 0 && _caretLine < _lines.Length && _caretOffset != null && _caretOffset >= 0)
            {
                
                if (_caretOffset.Value <= _lines[_caretLine].Length)
                {
                    // mettre à jour la ligne avec le point d'insertion
                    _lines[_caretLine] = _lines[_caretLine][.._caretOffset.Value] + "▪" + (_caretOffset.Value == _lines[_caretLine].Length ? "" : _lines[_caretLine][(_caretOffset.Value)..]);
                    _styles[_caretLine] = _styles[_caretLine].Take(_caretOffset.Value).Concat(new[] { _insertionPointStyle }).Concat(_styles[_caretLine].Skip(_caretOffset.Value)).ToList();
                    // Checked after insertion: a remainder of 1 means the marker opened a new row,
                    // e.g. 30 → 31 characters grows from 1 row to 2.
                    if (_lines[_caretLine].Length % MAXLINELENGTH == 1)
                    {
                        // le premier changement s'est aussi ajustement du nombre de lignes
                        ComputeNewLineSize(_caretLine);
                    } // end if
                }
            }
        }
        /// <summary>
        /// Obtient la plus petite zone d'affichage d'un fragment de la ligne
        /// </summary>
        /// <param name="line">Le contenu de la ligne concernée</param>
        /// <returns>La zone en fonction de la fonte choisie</returns>
        protected Rectangle ComputePartialLineSize(string line)
        {
            Rectangle rectangle = new(0, 0, 0, 0);
            var length = (line.Length + MAXLINELENGTH - 1) / MAXLINELENGTH;
            Point point = new(0, 0);
            for (var i = 0; i < length; i++)
            {
                // Rows hold MAXLINELENGTH characters each, so this rounds up: 61 characters give
                // (61 + 29) / 30 = 3 rows, and an empty string gives 0 rows and an all-zero
                // rectangle.
                var chars = _fontSizeBuilder.CalculateSize(line.Substring(i * MAXLINELENGTH, i + 1 == length ? line.Length - i * MAXLINELENGTH : MAXLINELENGTH));
                // Each row is measured from X = 0, so Left ends up as the width of the last row,
                // that is, the X just past the fragment's final character, and Top is that row's
                // offset from the top of the line.
                rectangle = new Rectangle(point.X + (int)chars.size.Width, point.Y, (int)chars.size.Width, (int)chars.size.Height);
                point = new Point(0, point.Y + (int)chars.size.Height);
            }

            return rectangle;
        }
        /// <summary>
        /// Obtient la plus petite zone d'affichage d'un fragment de la ligne
        /// </summary>
        /// <param name="line">La ligne concernée dans la liste des lignes</param>
        /// <param name="length">La longueur en fonction de la fonte choisie</param>
        /// <returns></returns>
        protected Rectangle ComputePartialLineSize(int lineIndex, int length)
        {
            return ComputePartialLineSize(_lines[lineIndex][..length]);
        }
        /// <summary>
        /// Obtient la plus petite zone d'affichage d'un fragment de la ligne
        /// </summary>
        /// <param name="line">La ligne concernée</param>
        /// <param name="length">La longueur souhaitée dda la ligne</param>
        /// <returns>La zone d'affichage de la ligne</returns>
        protected Rectangle ComputePartialLineSize(string line, int length)
        {
            return ComputePartialLineSize(line[..length]);
        }
        /// <summary>
        /// Obtient la taille minimale de la ligne pour qu'elle soit affichable
        /// </summary>
        /// <param name="line">La ligne de texte</param>
        /// <returns>La taille de la ligne pour affichage</returns>
        protected SizeF ComputeNewLineSize(int lineIndex, string line)
        {
            // déterminer le nombre de lignes en fonction du nombre total de caractères par ligne
            int numberOfLines = (line.Length + MAXLINELENGTH - 1) / MAXLINELENGTH;
            float pixels = 0;
            // mise à jour de la taille de la ligne en fonction de la police
            for (var i = 0; i < numberOfLines; i++)
            {
                // The last row takes the remaining characters, the others exactly MAXLINELENGTH;
                // e.g. 45 characters give Substring(0, 30) and Substring(30, 15).
                CharacterFont chars = _fontSizeBuilder.CalculateSize(line.Substring(i * MAXLINELENGTH, i+1 == numberOfLines ? line.Length - i * MAXLINELENGTH : MAXLINELENGTH));
                // The width is the widest row including its extra space; the height is rows × font
                // height, which matches the row advance used in OnPaint.
                if (pixels < chars.size.Width + chars.extraSpace)
                    pixels = chars.size.Width + chars.extraSpace;
            }
            return new SizeF(pixels, numberOfLines * _font.GetHeight());
        }
        /// <summary>
        /// Compute the minimal size of the text line to get all the characters
        /// </summary>
        /// <param name="line">The line number</param>
        protected void ComputeNewLineSize(int line)
        {
            _lengths[line] = ComputeNewLineSize(line, _lines[line]);
        }
        /// <summary>
        /// Sizing
        /// </summary>
        protected void ComputeNewSize()
        {
            // Only the caret line's size is refreshed; other lines keep their stored sizes.
            ComputeNewLineSize(_caretLine);
        }
        /// <summary>
        /// Update dependency sizes
        /// </summary>
        protected void UpdateSize()
        {
            var maxWidthSize = _lengths.Max(u => u.Width);
            
            System.Diagnostics.Debug.WriteLine($"MaxWidthSize = {maxWidthSize}");
            // Resizes only when the measured width differs from the stored one. InitialSize stays
            // unzoomed and the control's real size is that value times the zoom factor.
            if (InitialSize.Width > maxWidthSize || InitialSize.Width < maxWidthSize)
            {
                InitialSize = new Size((int)maxWidthSize, InitialSize.Height);
                Width = (int)(InitialSize.Width * _zoomFactor);
                System.Diagnostics.Debug.WriteLine($"Resize width , new size : {Width}");
            }
            // The height is the sum of all line heights, each being rows × font height.
            var totalHeightSize = _lengths.Sum(u => u.Height);
            System.Diagnostics.Debug.WriteLine($"Totalheight = {totalHeightSize}");
            if (InitialSize.Height > totalHeightSize || InitialSize.Height < totalHeightSize)
            {
                InitialSize = new Size(InitialSize.Width, (int)totalHeightSize);
                Height = (int)(InitialSize.Height * _zoomFactor);
                System.Diagnostics.Debug.WriteLine($"Resize height , new size : {Height}");
            }
        }
        ///<summary>
        /// Mettre à jour les tailles de toutes les lignes concernées par les saisies
        /// </summary>
        protected void ComputeSizeAndLength()
        {
            for (int i = 0; i < _lines.Length; i++)
            {
                ComputeNewLineSize(i);
            }
            System.Diagnostics.Debug.WriteLine($"New computed size TextControl : {_lengths.Max(u => u.Width) * _zoomFactor}, {_lengths.Sum(u => u.Height)  * _zoomFactor}");
            // Sets the control size from every line: the width of the widest line and the sum of
            // all line heights, both scaled by zoom. The constructor relies on this to replace the
            // 148 × 148 size set in InitializeComponent.
            Width = (int)(_lengths.Max(u => u.Width) * _zoomFactor);
            Height = (int)(_lengths.Sum(u => u.Height) * _zoomFactor);
            System.Diagnostics.Debug.WriteLine($"New size TextControl : {Width}, {Height}");
        }
        /// <summary>
        /// Recherche où se trouve la position du "click" dans la ligne
        /// </summary>
        /// <param name="line">la ligne à rechercher</param>
        /// <param name="position">La variable de position dans le texte</param>
        /// <param name="e">Les propriétés de positionnement du curseur</param>
        /// <returns>La position dans la ligne du texte</returns>
        protected int SearchInLine(string line, ref PointF position, MouseEventArgs e)
        {
            // Hit test one character at a time, accumulating X. position is passed by ref so the
            // caller keeps the Y reached after this line and tests the next line below it. An
            // empty line has 0 rows, returns -1 and leaves Y unchanged.
            var numberOfLines = (line.Length + MAXLINELENGTH - 1) / MAXLINELENGTH;
            int i = 0, j = 0;
            while(i < numberOfLines)
            {
                while (j < (i + 1 == numberOfLines ? line.Length : (i+1) * MAXLINELENGTH))
                {
                    CharacterFont character = _fontSizeBuilder.CalculateSize(line.Substring(j, 1));
                    if (position.X <= e.X && position.X + character.size.Width >= e.X && position.Y <= e.Y && position.Y + character.size.Height >= e.Y)
                    {
                        _caret = new Point(e.X, (Int32)position.Y);
                        return j;
                    }
                    position = new PointF(position.X + character.size.Width, position.Y);
                    j++;
                }
                // A click below the last character of a row but within that row's band places the
                // offset at the end of the row.
                if(position.Y <= e.Y && position.Y + _font.GetHeight() >= e.Y)
                {
                    _caret = new Point((Int32)position.X, (Int32)position.Y);
                    return j;
                }
                // Later rows start at X = 10, the same indent DrawLine uses after a wrap.
                position = new PointF(10, position.Y + _font.GetHeight());
                i++;
                
            }
            // -1 means the click is not on this line.
            return -1;
        }
        /// <summary>
        /// The text is drawn scaled by the zoom, so the mouse is brought back to its unzoomed
        /// coordinates before SearchInLine.
        /// </summary>
        protected MouseEventArgs Unzoom(MouseEventArgs e)
        {
            return new MouseEventArgs(e.Button, e.Clicks, (int)(e.X / _zoomFactor), (int)(e.Y / _zoomFactor), e.Delta);
        }
        #endregion
        /// <summary>
        /// Gère l'action du clic souris
        /// </summary>
        /// <param name="e">L'événement associé</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            e = Unzoom(e);
            PointF position = new PointF(0, 0);
            for (var i = 0; i < _lines.Length; i++)
            {
                // X restarts for each line; Y carries over from the previous SearchInLine call.
                position = new PointF(0, position.Y);
                // The offset is computed on the text as drawn, marker included; on the marker's
                // line, an offset past the marker is one less once the marker is removed.
                var offset = SearchInLine(_lines[i], ref position, e);
                if (offset != -1)
                {
                    if (i == _caretLine && offset > _caretOffset)
                        offset--;
                    // le point d'insertion est supprimé
                    SuppressInsertionPoint();
                    
                    // la ligne contenant le point d'insertion est mise à jour
                    if(_caretLine != i)
                    {
                        // mettre à jour le cache de l'ancienne ligne car le point d'insertion nécessite de recalculer
                        CacheImageLine(_caretLine);
                    }
                    // Both the offset and the line are set before AddInsertionPoint, which reads
                    // them.
                    _caretOffset = offset;
                    _caretLine = i;
                    
                    // réattribution du caret
                    _caret = null;

                    System.Diagnostics.Debug.WriteLine("CaretOffset MouseDown :" + _caretOffset.Value.ToString());
                    // insertion du point d'insertion dans la ligne
                    AddInsertionPoint();
                    // mise à jour du cache de la ligne
                    RemoveCacheImageLine(i);

                    // Mise en fonction de la souris sur cette position
                    ComputeNewSize();
                    
                    // mise à jour de la pile de position
                    PushPosition();

                    // mise à jour du scrolling 
                    RunAdjustScrolling();
                    
                    UpdateSize();

                    // redessiner le point d'insertion à sa nouvelle place
                    Invalidate();
                    Focus();
                    return;
                }    
            }
        }
        /// <summary>
        /// Gère les déplacements de la souris dans le texte...
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            e = Unzoom(e);
            // lorsque le point d'insertion n'est pas pris en compte
            if(_caretOffset == null)
            {
                PointF position = new PointF(0, 0);
                for (var i = 0; i < _lines.Length; i++)
                {
                    // comme pour le clic, X repart de 0 à chaque ligne
                    position = new PointF(0, position.Y);
                    var offset = SearchInLine(_lines[i], ref position, e);
                    if (offset != -1)
                    {
                        // With no caret, hovering sets _caret through SearchInLine and a repaint
                        // draws the vertical bar there.
                        Invalidate();
                        return;
                    }
                }
                // le point d'insertion n'existe pas
                _caret = null;
                Invalidate();
            }
        }
        /// <summary>
        /// Gère les touches scalaires du clavier
        /// </summary>
        /// <param name="e">L'événement de la frappe</param>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.KeyChar == '\b') // touche retour arrière
            {
                if (_caretOffset != null)
                {
                    if (_caretOffset > 0)
                    {
                        // modifier la ligne courante avec un caractère d'espacement
                        _lines[_caretLine] = _lines[_caretLine].Substring(0, _caretOffset.Value - 1) + "▪" + _lines[_caretLine].Substring(_caretOffset.Value + 1);
                        _styles[_caretLine] = _styles[_caretLine].Take(_caretOffset.Value - 1).Concat(new[] { _insertionPointStyle }).Concat(_styles[_caretLine].Skip(_caretOffset.Value + 1)).ToList();
                        // mise en place du point d'insertion à la position suivante
                        _caretOffset--;
                        // mise à jour de la taille de la ligne où se trouve le point d'insion
                        ComputeNewSize();

                        // mise à jour des positions et leur pile
                        PushPosition();
                        // recalcul les points de scrolling
                        RunAdjustScrolling();
                        UpdateSize();
                    }
                    else // fusionner cette ligne avec la ligne précédente
                    {
                        // At offset 0 the current line starts with the marker. After it is
                        // appended to the previous line, the marker sits exactly at the old length
                        // of that line, which becomes the new offset.
                        if (_caretLine > 0)
                        {
                            // la ligne précédente existe, porter le point d'insertion à la fin de cette ligne précédente
                            _caretOffset = _lines[_caretLine - 1].Length;
                            _lines[_caretLine - 1] = _lines[_caretLine - 1] + _lines[_caretLine];
                            _styles[_caretLine - 1] = _styles[_caretLine - 1].Concat(_styles[_caretLine]).ToList();
                            // _lines, _lengths and _styles are parallel arrays indexed by line, so
                            // each one drops the same index.
                            _lines = _lines.Take(_caretLine).Concat(_lines.Skip(_caretLine + 1)).ToArray();
                            _lengths = _lengths.Take(_caretLine).Concat(_lengths.Skip(_caretLine + 1)).ToArray();
                            _styles = _styles.Take(_caretLine).Concat(_styles.Skip(_caretLine + 1)).ToArray();
                            // The caret line index moves down by one together with the merged
                            // text.
                            _caretLine--;
                            // compter la nouvelle taille de la ligne courante
                            ComputeNewSize();

                            // mettre à jour les images des lignes, dont les suivantes ont changé d'indice
                            CacheImageForAll();
                            RemoveCacheImageLine(_caretLine);

                            // mise à jour des positions et leur pile
                            PushPosition();
                            // recalcul les points de scrolling
                            RunAdjustScrolling();
                            UpdateSize();
                        }
                        else
                        {
                            // la première ligne n'a pas de précédent
                            return;
                        }
                    } // end else
                }
            }
            else if (e.KeyChar == '\r') // touche entrée
            {
                // diviser la ligne actuelle au niveau du point d'insertion en 2 lignes
                _lines = _lines.Take(_caretLine + 1).Concat(new[] { "" }).Concat(_lines.Skip(_caretLine + 1)).ToArray();
                _lengths = _lengths.Take(_caretLine + 1).Concat(new[] { new SizeF(0, 0) }).Concat(_lengths.Skip(_caretLine + 1)).ToArray();
                _styles = _styles.Take(_caretLine + 1).Concat(new[] { new List<Style>() }).Concat(_styles.Skip(_caretLine + 1)).ToArray();
                // The tail from the offset includes the marker, so the new line starts with it and
                // the caret offset becomes 0.
                _lines[_caretLine + 1] = _lines[_caretLine].Substring(_caretOffset.Value); 
                _styles[_caretLine + 1] = _styles[_caretLine].Skip(_caretOffset.Value).ToList();

                // mise à jour de la taille des lignes
                ComputeNewLineSize(_caretLine + 1);

                _lines[_caretLine] = _lines[_caretLine].Substring(0, _caretOffset.Value);
                _styles[_caretLine] = _styles[_caretLine].Take(_caretOffset.Value).ToList();
                ComputeNewLineSize(_caretLine);

                // la seconde ligne est devenue la ligne courante
                _caretOffset = 0;
                // The caret moves to the new second half of the split line.
                _caretLine++;
                // mettre à jour les images des lignes, dont les suivantes ont changé d'indice
                CacheImageForAll();
                RemoveCacheImageLine(_caretLine);

                // mise à jour des positions et leur pile
                PushPosition();
                // recalcul les points de scrolling
                RunAdjustScrolling();
                UpdateSize();
            }
            else // autres caractères
            {
                // Mettre à jour la ligne en inscrivant le caractère saisi sans effacer le point d'insertion"
                if (_caretOffset != null)
                {
                    // The typed character goes before the marker and the offset moves past it, so
                    // the marker stays right after the inserted character.
                    _lines[_caretLine] = _lines[_caretLine].Substring(0, _caretOffset.Value) + e.KeyChar.ToString() + _lines[_caretLine].Substring(_caretOffset.Value);
                    
                    // The style list gets one entry at the same index so it keeps the same length
                    // as the text.
                    _styles[_caretLine] = _styles[_caretLine].Take(_caretOffset.Value).Concat(new[] { _defaultStyle }).Concat(_styles[_caretLine].Skip(_caretOffset.Value)).ToList();
                    _caretOffset++;
                    System.Diagnostics.Debug.WriteLine("CaretOffset = " + _caretOffset.ToString());
                    _caret = null;

                }
                else return;
                // mise à jour de la taille de la ligne où se trouve le point d'insion
                ComputeNewSize();

                // mise à jour des positions et leur pile
                PushPosition();
                // recalcul les points de scrolling
                RunAdjustScrolling();
                UpdateSize();
            } // end if
            // The hover bar is cleared after any key press; the marker character shows the caret
            // from now on.
            _caret = null;
            Invalidate();
            // Marks the key as consumed so it is not processed further.
            e.Handled = true;
        } // end void
        
        /// <summary>
        /// Gère ce qui se passe lorsque l'élément prend le focus.
        /// </summary>
        /// <param name="e">l'événement associé</param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // A mouse press leaves the marker to OnMouseDown, which resolves it on the text as the
            // user saw it.
            if (_caretOffset != null || MouseButtons != MouseButtons.None)
            {
                // il y a déjà un caret visible
                return;
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("Previous key = " + _lastPressedKey.ToString());
                // Entering by Left or Up puts the caret after the last character of the last line;
                // any other key puts it before the first character of the first line.
                // LastPressedKey is set in OnPreviewKeyDown, and the container can also set it.
                if (_lastPressedKey == Keys.Left || _lastPressedKey == Keys.Up)
                {
                    // The marker is appended, so the offset equals the length before appending.
                    _caretLine = _lines.Count() - 1;
                    _caretOffset = _lines[_caretLine].Length;
                    _lines[_caretLine] += "▪";
                    _styles[_caretLine] = _styles[_caretLine].Append(_insertionPointStyle).ToList();

                    ComputeNewSize();
                    RemoveCacheImageLine(_caretLine);
                    PushPosition();
                    RunAdjustScrolling();
                    UpdateSize();
                }
                else
                {
                    _caretLine = 0;
                    _caretOffset = 0;
                    _lines[_caretLine] = "▪" + _lines[_caretLine][(int)_caretOffset..];
                    _styles[_caretLine] = new List<Style>() { _insertionPointStyle }.Concat(_styles[_caretLine].Skip(_caretOffset.Value)).ToList();
                    RemoveCacheImageLine(_caretLine);
                    ComputeNewSize();
                    // Offset 0 on line 0 is the control's own origin, so Left/Top is pushed
                    // directly instead of being measured.
                    PushPosition(Left,  Top);
                    RunAdjustScrolling();
                    UpdateSize();
                }
            }
            Invalidate();
        }
        /// <summary>
        /// Gère ce qui se passe lorsque l'élément perd le focus.
        /// </summary>
        /// <param name="e">L'événement associé</param>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (_caretOffset != null)
            {
                // supprimer le point d'insertion
                _lines[_caretLine] = _lines[_caretLine][.._caretOffset.Value] + _lines[_caretLine][(_caretOffset.Value + 1)..];
                _styles[_caretLine] = _styles[_caretLine].Take(_caretOffset.Value).Concat(_styles[_caretLine].Skip(_caretOffset.Value + 1)).ToList();

                // mettre à jour la taille des lignes
                ComputeNewSize();
                // recompute la taille du texte du conrôle si nécessaire
                CacheImageForAll();
                UpdateSize();
                // Suppression du caret
                _caretOffset = null;
            }
            _caret = null;
            Invalidate();
        }
        /// <summary>
        /// Gère l'événement permettant de capter les touches de direction
        /// </summary>
        /// <param name="e">l'objet associé</param>
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            // Recorded before any other handling, even when there is no caret, so OnGotFocus can
            // tell which direction focus arrived from.
            LastPressedKey = e.KeyCode;
            if (_caretOffset != null)
            {
                Int32 lineCount = _lines.Length;
                // The length includes the marker, so the last valid offset is charCount - 1, where
                // the marker is at the end of the line.
                Int32 charCount = _caretLine < lineCount ? _lines[_caretLine].Length : 0;
                if (e.KeyCode == Keys.Left) // la flèche est à gauche
                {
                    if (_caretOffset > 0) // le caractère est positionné après le début
                    {
                        System.Diagnostics.Debug.WriteLine("Caretoffset = " + _caretOffset.ToString());
                        SuppressInsertionPoint();
                        _caretOffset--;
                        AddInsertionPoint();
                        System.Diagnostics.Debug.WriteLine("AddInsertionPoint : " + _caretOffset.ToString());

                        // mise à jour de la taille de la ligne où se trouve le point d'insion
                        ComputeNewSize();
                        // mise à jour des positions et leur pile
                        PushPosition();
                        // recalcul les points de scrolling
                        RunAdjustScrolling();
                        UpdateSize();

                        // Marking an arrow key as an input key keeps Windows Forms from using it
                        // for focus navigation. When the caret cannot move any further, the key is
                        // not marked and focus can leave the control.
                        e.IsInputKey = true;
                    }
                    else if (_caretLine > 0) // le caractère est sur la ligne à gauche de la ligne courante
                    {
                        // effacer le point d'insertion de la ligne courante
                        SuppressInsertionPoint();
                        // changement de ligne
                        _caretLine--;
                        
                        // Left from the start of a line puts the caret after the last character of
                        // the previous line.
                        _caretOffset = _lines[_caretLine].Length;
                        _lines[_caretLine] += "▪";
                        _styles[_caretLine] = _styles[_caretLine].Append(_insertionPointStyle).ToList();
                        
                        // mise à jour de la taille de la nouvelle ligne
                        ComputeNewSize();
                        
                        // mise à da de l'image cachée de la ligne précédente
                        CacheImageLine(_caretLine + 1);
                        RemoveCacheImageLine(_caretLine);
                        
                        // mise à jour des positions et leur pile
                        PushPosition();
                        // recalcul les points de scrolling
                        RunAdjustScrolling();
                        UpdateSize();

                        // l'événement est géré dans le texte
                        e.IsInputKey = true;
                    }
                }
                else if (e.KeyCode == Keys.Right)
                {
                    if (_caretOffset < charCount - 1)
                    {
                        SuppressInsertionPoint();
                        _caretOffset++;
                        AddInsertionPoint();
                        
                        
                        // mise à jour de la taille de la ligne où se trouve le point d'insion
                        ComputeNewSize();
                        // mise à jour des positions et leur pile
                        PushPosition();
                        // recalcul les points de scrolling
                        RunAdjustScrolling();
                        UpdateSize();

                        // l'événement est géré dans le texte
                        e.IsInputKey = true;
                    }
                    else if (_caretLine < lineCount - 1)
                    {
                        // effacer le point d'insertion de la ligne courante
                        SuppressInsertionPoint();
                        // changement de ligne
                        _caretLine++;

                        _caretOffset = 0;
                        // Right from the end of a line puts the caret before the first character
                        // of the next line.
                        _lines[_caretLine] = "▪" + _lines[_caretLine];
                        _styles[_caretLine] = new List<Style>() { _insertionPointStyle }.Concat( _styles[_caretLine]).ToList();
                        // mise à jour de la taille de la nouvelle ligne
                        ComputeNewSize();
                        // mise à da de l'image cachée de la ligne précédente
                        CacheImageLine(_caretLine - 1);
                        RemoveCacheImageLine(_caretLine);

                        // mise à jour des positions et leur pile
                        PushPosition();
                        // recalcul les points de scrolling
                        RunAdjustScrolling();
                        UpdateSize();

                        // l'événement est géré dans le texte
                        e.IsInputKey = true;
                    }
                }
                else if (e.KeyCode == Keys.Up)
                {
                    if (_caretLine > 0)
                    {
                        SuppressInsertionPoint();
                        // changement de ligne
                        _caretLine--;
                        
                        var maxCaretOffset = _lines[_caretLine].Length;
                        // Vertical moves keep the same column, clamped to the target line's length
                        // (the end of the line is allowed).
                        _caretOffset = Math.Min((int)_caretOffset, maxCaretOffset);
                        AddInsertionPoint();
                        // mise à jour de la taille de la nouvelle ligne
                        ComputeNewSize();
                        // mise à da de l'image cachée de la ligne précédente
                        CacheImageLine(_caretLine + 1);
                        RemoveCacheImageLine(_caretLine);

                        // mise à jour des positions et leur pile
                        PushPosition();
                        // recalcul les points de scrolling
                        RunAdjustScrolling();
                        UpdateSize();

                        // l'événement est géré dans le texte
                        e.IsInputKey = true;
                    }
                }
                else if (e.KeyCode == Keys.Down)
                {
                    if (_caretLine < lineCount - 1)
                    {
                        SuppressInsertionPoint();

                        // changement de ligne
                        _caretLine++;
                        var maxCaretOffset = _lines[_caretLine].Length;
                        _caretOffset = Math.Min((int)_caretOffset, maxCaretOffset);
                        AddInsertionPoint();
                        // mise à jour de la taille de la nouvelle ligne
                        ComputeNewSize();
                        // mise à da de l'image cachée de la ligne précédente
                        CacheImageLine(_caretLine - 1);
                        RemoveCacheImageLine(_caretLine);

                        // mise à jour des positions et leur pile
                        PushPosition();
                        // recalcul les points de scrolling
                        RunAdjustScrolling();
                        UpdateSize();

                        // l'événement est géré dans le texte
                        e.IsInputKey = true;
                    }
                } // end else
                // Au bord du texte, la flèche donne le focus à la zone voisine du conteneur, comme
                // le fait Windows ; sous Mono, elle irait aussi aux barres de défilement.
                if (!e.IsInputKey && Parent != null && (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
                {
                    e.IsInputKey = Parent.SelectNextControl(this, e.KeyCode == Keys.Right || e.KeyCode == Keys.Down, false, false, true);
                }
                System.Diagnostics.Debug.WriteLine("Invalidate in OnPreviewKeyDown : " + e.IsInputKey.ToString());
                Invalidate();
            } // end if
            base.OnPreviewKeyDown(e);
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
        }
        #endregion Protected

        #region Private
        
        /// <summary>
        /// Dessine une ligne du texte
        /// </summary>
        /// <param name="graphics">l'objet de dessin</param>
        /// <param name="line">la ligne à dessiner</param>
        /// <param name="position">la position de dessin</param>
        private void DrawLine(Graphics graphics, int line, PointF position)
        {
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            Style? currentStyle = null;
            String sequence = String.Empty;
            // j counts the characters on the current row; the loop is bounded by both the styles
            // and the text in case their lengths differ.
            for (int j = 0, i = 0; i < _styles[line].Count && i < _lines[line].Length; i++, j++)
            {
                if (currentStyle != null) // ce n'est pas la première fois
                {
                    // le style est le même
                    if (currentStyle == _styles[line][i] && j < MAXLINELENGTH)
                    {
                        // concaténation des 2 caractères
                        sequence += _lines[line][i].ToString();
                    }
                    else
                    {
                        // After MAXLINELENGTH characters the current run is drawn and the next row
                        // starts at X = 10, one font height lower.
                        if (j >= MAXLINELENGTH)
                        {
                            // j is reset to 0 while the new row already holds one character; the
                            // loop's j++ then brings it to 1.
                            j = 0;
                            // il faut dessiner la sous ligne
                            currentStyle.Draw(graphics, sequence, _fontSizeBuilder, ref position);
                            // les styles sont différents, il faut dessiner les caractères cumulés avec le style précédent
                            currentStyle = _styles[line][i];
                            sequence = _lines[line][i].ToString();

                            position = new PointF(10, position.Y + _font.GetHeight());
                        }
                        else
                        {
                            // il faut dessiner la sous ligne
                            currentStyle.Draw(graphics, sequence, _fontSizeBuilder, ref position);
                            // les styles sont différents, il faut dessiner les caractères cumulés avec le style précédent
                            currentStyle = _styles[line][i];
                            sequence = _lines[line][i].ToString();

                        } // end else if (j >= MAXLINELENGTH)
                    } // end else if(currentStyle == _styles[line][i] && j < MAXLINELENGTH)
                }
                else
                {
                    // le premier style est actif et la séquence initialisée
                    currentStyle = _styles[line][i];
                    sequence = _lines[line][i].ToString();
                }// end if
            } // end for
            // The final run is never drawn inside the loop and is drawn here.
            if(currentStyle != null)
            {
                // dessiner la dernière séquence
                currentStyle.Draw(graphics, sequence, _fontSizeBuilder, ref position);
                currentStyle = null;
                sequence = String.Empty;
            }
        }
        /// <summary>
        /// Supprime l'image de la ligne du cache afin qu'elle soit redessinée
        /// </summary>
        /// <param name="line">La ligne en question</param>
        private void RemoveCacheImageLine(int line)
        {
            if(_imageCache.ContainsKey(line))
            {
                // The bitmap is disposed before its entry is removed, because nothing else holds
                // it.
                _imageCache[line].Dispose();
                _imageCache.Remove(line);
            }
        }

        private void CacheImageForAll()
        {
            for (int i = 0; i < _lines.Length; i++)
            {
                CacheImageLine(i);
            }
        }
        /// <summary>
        /// Enregistre l'image de la ligne dans le cache
        /// </summary>
        /// <param name="line">La ligne numéro de l'image à enregistrer</param>
        private void CacheImageLine(int line)
        {
            // une ligne vide n'a pas d'image
            if (_lengths[line].Width < 1 || _lengths[line].Height < 1)
            {
                RemoveCacheImageLine(line);
                return;
            }
            // créer un bitmap de dessin
            Bitmap bitmap = new Bitmap((int)_lengths[line].Width, (int)_lengths[line].Height);
            using (Graphics g1 = Graphics.FromImage(bitmap)) // initialiser un dessinateur, dessin (0, 0)
                DrawLine(g1, line, new PointF(0, 0));
            // sauver le bitmap dans le cache
            if (_imageCache.ContainsKey(line))
            {
                // The bitmap being replaced is disposed so that overwriting the entry does not
                // leave it undisposed.
                _imageCache[line].Dispose();
                _imageCache[line] = bitmap;
            }
            else
            {
                _imageCache.Add(line, bitmap);
            }
        }

        private void DisplayImageLine(Graphics g, int line, PointF position)
        {
            if (_imageCache.ContainsKey(line))
            {
                // Lines with no cached image, including the caret line, are drawn directly.
                var bitmap = _imageCache[line];
                g.DrawImage(bitmap, position);
            }
            else
            {
                // dessiner la ligne dans l'ecran graphique
                DrawLine(g, line, position);
            }
        }

        /// <summary>
        /// Procède au dessin du texte
        /// </summary>
        /// <param name="e">Les arguments associés</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // positionner le point de dessin au début de la ligne
            e.Graphics.ScaleTransform(_zoomFactor, _zoomFactor); // scaling factor
            PointF position = new PointF(0, 0);
            // Dessiner les lignes de texte
            for (var i = 0; i < _styles.Length && i < _lines.Length; i++)
            {
                DisplayImageLine(e.Graphics, i, position);
                // Each line advances by its row count × font height, the same height
                // ComputeNewLineSize stores.
                var count = (_lines[i].Length + MAXLINELENGTH - 1) / MAXLINELENGTH;
                position = new PointF(0, position.Y + count * _font.GetHeight());
            }

            // dessiner le caret
            if (_caret.HasValue)
            {
                // Dessine le curseur si celui-ci est visible
                e.Graphics.DrawLine(_pen, _caret.Value.X, _caret.Value.Y, _caret.Value.X, _caret.Value.Y + _font.GetHeight());
            }
        } // end void
        
        #endregion private

        #region Public
        /// <summary>
        /// Zoom the contents
        /// </summary>
        /// <param name="zoomFactor">the zoom factor</param>
        public void Zoom(float zoomFactor)
        {
            // Only the zoom factor changes; the stored line sizes stay unzoomed.
            _zoomFactor = zoomFactor;
            System.Diagnostics.Debug.WriteLine("New zoom factor : " + _zoomFactor.ToString());
            // mettre à jour les dimensions du Text Control
            ComputeSizeAndLength();
            // mettre à jour le cache
            CacheImageForAll();
            // After the rebuild, the caret line's image is dropped again so that line keeps being
            // drawn live.
            if (_caretOffset != null)
                RemoveCacheImageLine(_caretLine);
            
            Invalidate();
        }
        /// <summary>
        /// Dispose the control
        /// </summary>
        public void Dispose()
        {
            // Disposer les instances de TextControl
            base.Dispose();

            // supprimer le caret s'il existe
            _caret = null;
            _lastPressedKey = Keys.None;
            _font.Dispose();
           
            _insertionPointStyle.Dispose();
            _defaultStyle.Dispose();
            _brush.Dispose();
            _pen.Dispose();

            _styles.ToList().ForEach(x => x.ForEach(y => y.Dispose()));

            // All is used only to visit every entry; returning true means none are skipped.
            _imageCache.All(kv =>
            { 
                kv.Value.Dispose(); 
                return true; 
            });

        } // end void
        /// <summary>
        /// Dispose objects used
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        } // end void
        /// <summary>
        /// Initialisation des composants
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TextControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.DoubleBuffered = true;
            this.Name = "TextControl";
            this.Size = new System.Drawing.Size(148, 148);
            this.ResumeLayout(false);

        } // end void
        /// <summary>
        /// 1 means no zoom; it scales the control size, the pushed positions and the painting.
        /// </summary>
        float _zoomFactor;
        private Dictionary<int, Bitmap> _imageCache;
        #endregion Public
    } // end class
} // end namespace
