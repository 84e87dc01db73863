/*
 * Reads a SQL-like WHERE or ORDER BY clause one character at a time and builds one part of it: a
 * field name, a comparison or keyword, and for WHERE a parameter index after @. Each character
 * goes to the Character setter, which acts on the current state and on the clause the part belongs
 * to. SELECT characters are ignored, except that brackets mark the part ready. Once the part is
 * complete, setting Ready classifies it through DetermineType, and characters read past the part
 * are kept in NextPartText. CharacterProvider supplies the characters upper-cased and returns '\0'
 * past the end.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Silverlight.SqlStatementEvaluator
{
    internal class StringPart
    {
        /// <summary>
        /// Flag kept for the caller; nothing in this class reads or sets it.
        /// </summary>
        private bool _addedToCollection;
        /// <summary>
        /// Chooses which buffer ordinary characters go to; it starts at FieldName, and
        /// SwitchToComparison and SwitchToParameterIndex move it.
        /// </summary>
        private CurrentPropertyEnum _currentProperty;
        private StringBuilder _fieldName;
        /// <summary>
        /// Characters that belong to the following part: those that arrive after Ready, a bracket
        /// that follows a word, or a comparison prefix dropped because of an unexpected character.
        /// </summary>
        private StringBuilder _nextPartText;
        /// <summary>
        /// Holds a comparison operator, LIKE, a keyword or a bracket in WHERE, or ASC/DESC in ORDER
        /// BY; DetermineType classifies the part by this text.
        /// </summary>
        private StringBuilder _comparison;
        private bool _ready;
        private SqlStatementPartEnum _sqlStatementPart;
        private StringPartType _type;
        /// <summary>
        /// Set from outside; the parser itself never fills it.
        /// </summary>
        private object _parameter;
        /// <summary>
        /// Digits read after @, or after whitespace ends a comparison; ParameterIndex parses them.
        /// </summary>
        private StringBuilder _parameterIndex;

        /// <summary>
        /// Starts in the field-name state for the given clause; _ready is false and Type keeps its
        /// default until Ready is set.
        /// </summary>
        public StringPart(SqlStatementPartEnum sqlStatementPart)
        {
            _currentProperty = CurrentPropertyEnum.FieldName;
            _fieldName = new StringBuilder();
            _nextPartText = new StringBuilder();
            _comparison = new StringBuilder();
            _parameterIndex = new StringBuilder();
            _sqlStatementPart = sqlStatementPart;
        }

        public bool AddedToCollection
        {
            get
            {
                return _addedToCollection;
            }
            set
            {
                _addedToCollection = value;
            }
        }

        public char Character
        {
            set
            {
                // Whitespace ends whatever is being built. In WHERE a field name leads to the
                // comparison, a comparison leads to the parameter index, and digits make the part
                // ready. Leading or repeated spaces do nothing because each step needs a non-empty
                // buffer.
                if (char.IsWhiteSpace(value))
                {
                    switch (_sqlStatementPart)
                    {
                        case SqlStatementPartEnum.OrderBy:
                            switch (_currentProperty)
                            {
                                case CurrentPropertyEnum.FieldName:
                                    if (_fieldName.Length > 0)
                                    {
                                        SwitchToComparison();
                                    }
                                    break;
                                case CurrentPropertyEnum.Comparison:
                                    if (_comparison.Length > 0)
                                    {
                                        Ready = true;
                                    }
                                    break;
                            }
                            break;
                        case SqlStatementPartEnum.Select:
                            break;
                        case SqlStatementPartEnum.Where:
                            switch (_currentProperty)
                            {
                                case CurrentPropertyEnum.FieldName:
                                    if (_fieldName.Length > 0)
                                    {
                                        SwitchToComparison();
                                    }
                                    break;
                                case CurrentPropertyEnum.Comparison:
                                    if (_comparison.Length > 0)
                                    {
                                        SwitchToParameterIndex();
                                    }
                                    break;
                                case CurrentPropertyEnum.ParameterIndex:
                                    if (_parameterIndex.Length > 0)
                                    {
                                        Ready = true;
                                    }
                                    break;
                            }
                            break;
                    }
                }
                else if (value == '<')
                {
                    switch (_sqlStatementPart)
                    {
                        case SqlStatementPartEnum.OrderBy:
                            break;
                        case SqlStatementPartEnum.Select:
                            break;
                        case SqlStatementPartEnum.Where:
                            // Any of < > = forces the comparison state, which throws when no field
                            // name has been read, so a part cannot start with a symbol. AGE>=@0
                            // needs no spaces, since > and = build >= while AGE stays the field
                            // name. After Ready, a symbol is kept for the next part instead.
                            SwitchToComparison();
                            if (_ready)
                            {
                                _nextPartText.Append(value);
                            }
                            else
                            {
                                _comparison.Append(value);
                            }
                            break;
                    }
                }
                else if (value == '>')
                {
                    switch (_sqlStatementPart)
                    {
                        case SqlStatementPartEnum.OrderBy:
                            break;
                        case SqlStatementPartEnum.Select:
                            break;
                        case SqlStatementPartEnum.Where:
                            SwitchToComparison();
                            if (_ready)
                            {
                                _nextPartText.Append(value);
                            }
                            else
                            {
                                _comparison.Append(value);
                            }
                            break;
                    }
                }
                else if (value == '=')
                {
                    switch (_sqlStatementPart)
                    {
                        case SqlStatementPartEnum.OrderBy:
                            break;
                        case SqlStatementPartEnum.Select:
                            break;
                        case SqlStatementPartEnum.Where:
                            SwitchToComparison();
                            if (_ready)
                            {
                                _nextPartText.Append(value);
                            }
                            else
                            {
                                _comparison.Append(value);
                            }
                            break;
                    }
                }
                else if (value == '(')
                {
                    switch (_sqlStatementPart)
                    {
                        case SqlStatementPartEnum.OrderBy:
                            break;
                        case SqlStatementPartEnum.Select:
                            break;
                        case SqlStatementPartEnum.Where:
                            // A bracket on its own becomes the part's comparison text. After a
                            // word it goes to the next part, and Ready then turns the word into
                            // the comparison, so NOT( gives a Not part with ( waiting in
                            // NextPartText.
                            if (_fieldName.Length == 0)
                            {
                                _comparison.Append(value);
                            }
                            else
                            {
                                _nextPartText.Append(value);
                            }
                            break;
                    }
                    // Brackets mark the part ready in every clause; in ORDER BY with no sort word
                    // this classifies as Asc.
                    Ready = true;
                }
                else if (value == ')')
                {
                    switch (_sqlStatementPart)
                    {
                        case SqlStatementPartEnum.OrderBy:
                            break;
                        case SqlStatementPartEnum.Select:
                            break;
                        case SqlStatementPartEnum.Where:
                            if (_fieldName.Length == 0)
                            {
                                _comparison.Append(value);
                            }
                            else
                            {
                                _nextPartText.Append(value);
                            }
                            break;
                    }
                    Ready = true;
                }
                else if (value == '@')
                {
                    switch (_sqlStatementPart)
                    {
                        case SqlStatementPartEnum.OrderBy:
                            break;
                        case SqlStatementPartEnum.Select:
                            break;
                        case SqlStatementPartEnum.Where:
                            // @ starts the parameter index whatever state came before it.
                            SwitchToParameterIndex();
                            break;
                    }
                }
                else if (value == ',')
                {
                    switch (_sqlStatementPart)
                    {
                        // In ORDER BY a comma after a field name ends the part, so NAME DESC,
                        // gives Desc; a comma before any name is ignored.
                        case SqlStatementPartEnum.OrderBy:
                            if (_fieldName.Length > 0)
                            {
                                Ready = true;
                            }
                            break;
                        case SqlStatementPartEnum.Select:
                            break;
                        case SqlStatementPartEnum.Where:
                            break;
                    }
                }
                else
                {
                    switch (_sqlStatementPart)
                    {
                        case SqlStatementPartEnum.OrderBy:
                            switch (_currentProperty)
                            {
                                case CurrentPropertyEnum.FieldName:
                                    _fieldName.Append(value);
                                    break;
                                case CurrentPropertyEnum.Comparison:
                                    // A sort word is built only while each character can continue
                                    // ASC or DESC. For NAME AGE, A is taken but G is not, so A and
                                    // G move to NextPartText as AG and the part ends as Asc on
                                    // NAME.
                                    if (ValidateSortCharacter(value))
                                    {
                                        _comparison.Append(value);
                                    }
                                    else
                                    {
                                        if (_comparison.Length > 0)
                                        {
                                            _nextPartText.Append(_comparison.ToString());
                                            _comparison = new StringBuilder();
                                        }
                                        _nextPartText.Append(value);
                                        Ready = true;
                                    }
                                    break;
                            }
                            break;
                        case SqlStatementPartEnum.Select:
                            break;
                        case SqlStatementPartEnum.Where:
                            switch (_currentProperty)
                            {
                                case CurrentPropertyEnum.FieldName:
                                    _fieldName.Append(value);
                                    break;
                                case CurrentPropertyEnum.Comparison:
                                    // In WHERE only LIKE can be spelled letter by letter in the
                                    // comparison state. Any other character hands the partial text
                                    // and itself to NextPartText and marks the part ready, so the
                                    // Ready setter turns the field name read so far into the
                                    // comparison.
                                    if (ValidateComparisonCharacter(value))
                                    {
                                        _comparison.Append(value);
                                    }
                                    else
                                    {
                                        if (_comparison.Length > 0)
                                        {
                                            _nextPartText.Append(_comparison.ToString());
                                            _comparison = new StringBuilder();
                                        }
                                        _nextPartText.Append(value);
                                        Ready = true;
                                    }
                                    break;
                                case CurrentPropertyEnum.ParameterIndex:
                                    // Only digits may follow @; @X throws.
                                    if (!char.IsDigit(value))
                                    {
                                        throw new InvalidOperationException("ParameterIndex contains non-digit character: " + value);
                                    }
                                    _parameterIndex.Append(value);
                                    break;
                            }
                            break;
                    }
                }
            }
        }

        public string FieldName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _fieldName.ToString();
            }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                // Setting appends to the name already read rather than replacing it.
                _fieldName.Append(value);
            }
        }

        public string NextPartText
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Gives null rather than an empty string when nothing was carried over.
                if (_nextPartText.Length == 0)
                {
                    return null;
                }
                return _nextPartText.ToString();
            }
        }

        public object Parameter
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _parameter;
            }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                _parameter = value;
            }
        }

        public int ParameterIndex
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // -1 means no @ index was read; digits are parsed with the invariant culture, so
                // @12 gives 12.
                if (_parameterIndex.Length == 0)
                {
                    return -1;
                }
                return int.Parse(_parameterIndex.ToString(), CultureInfo.InvariantCulture);
            }
        }

        public bool Ready
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _ready;
            }
            set
            {
                // Setting false only clears the flag. Setting true reclassifies the part every
                // time; in WHERE a word still held as the field name with an empty comparison,
                // such as OR before a bracket, is moved into the comparison first.
                _ready = value;
                if (_ready)
                {
                    switch (_sqlStatementPart)
                    {
                        case SqlStatementPartEnum.OrderBy:
                            break;
                        case SqlStatementPartEnum.Select:
                            break;
                        case SqlStatementPartEnum.Where:
                            if (_fieldName.Length > 0 & _comparison.Length == 0)
                            {
                                _comparison.Append(_fieldName.ToString());
                                _fieldName = new StringBuilder();
                            }
                            break;
                    }
                    DetermineType();
                }
            }
        }

        public StringPartType Type
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// ORDER BY accepts only ASC, DESC or no sort word, which counts as Asc. WHERE accepts the
        /// listed operators, brackets and keywords, matched exactly and case-sensitively, and
        /// anything else throws InvalidOperationException.
        /// </summary>
        private void DetermineType()
        {
            switch (_sqlStatementPart)
            {
                case SqlStatementPartEnum.OrderBy:
                    if (_comparison.Length == 0)
                    {
                        _type = StringPartType.Asc;
                    }
                    else
                    {
                        switch (_comparison.ToString())
                        {
                            case "ASC":
                                _type = StringPartType.Asc;
                                break;
                            case "DESC":
                                _type = StringPartType.Desc;
                                break;
                            default:
                                throw new InvalidOperationException("Unrecognized part type: " + _fieldName.ToString());
                        }
                    }
                    break;
                case SqlStatementPartEnum.Select:
                    break;
                case SqlStatementPartEnum.Where:
                    switch (_comparison.ToString())
                    {
                        case "AND":
                            _type = StringPartType.And;
                            break;
                        case "=":
                            _type = StringPartType.Equal;
                            break;
                        case ">":
                            _type = StringPartType.Grater;
                            break;
                        case ">=":
                            _type = StringPartType.GraterOrEqual;
                            break;
                        case "(":
                            _type = StringPartType.LeftBracket;
                            break;
                        case "<":
                            _type = StringPartType.Less;
                            break;
                        case "<=":
                            _type = StringPartType.LessOrEqual;
                            break;
                        case "LIKE":
                            _type = StringPartType.Like;
                            break;
                        case "NOT":
                            _type = StringPartType.Not;
                            break;
                        case "OR":
                            _type = StringPartType.Or;
                            break;
                        case ")":
                            _type = StringPartType.RightBracket;
                            break;
                        default:
                            throw new InvalidOperationException("Unrecognized part type: " + _fieldName.ToString());
                    }
                    break;
            }
        }

        /// <summary>
        /// A word read as a field name that is really a keyword (AND, NOT, OR or a bracket) is
        /// moved into the comparison and the part becomes ready at once, so AND followed by a space
        /// gives an And part. An empty field name throws.
        /// </summary>
        private void SwitchToComparison()
        {
            if (_fieldName.Length == 0)
            {
                throw new InvalidOperationException("Field name cannot be empty");
            }
            if (_fieldName.ToString() == "AND" |
                _fieldName.ToString() == "(" |
                _fieldName.ToString() == "NOT" |
                _fieldName.ToString() == "OR" |
                _fieldName.ToString() == ")")
            {
                _comparison.Append(_fieldName.ToString());
                _fieldName = new StringBuilder();
                Ready = true;
            }
            _currentProperty = CurrentPropertyEnum.Comparison;
        }

        /// <summary>
        /// Nothing is reset here, so digits append to any already read.
        /// </summary>
        private void SwitchToParameterIndex()
        {
            _currentProperty = CurrentPropertyEnum.ParameterIndex;
        }

        private bool ValidateComparisonCharacter(char value)
        {
            if (_comparison.Length == 0)
            {
                if (value == 'L')
                {
                    return true;
                }
                return false;
            }
            if (_comparison.Length == 1)
            {
                if (value == 'I')
                {
                    return true;
                }
                return false;
            }
            if (_comparison.Length == 2)
            {
                if (value == 'K')
                {
                    return true;
                }
                return false;
            }
            if (_comparison.Length == 3)
            {
                if (value == 'E')
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Checks each position against ASC and DESC separately: A or D, then S or E, then C or S,
        /// then C. A mix such as DSC passes here and is rejected later by DetermineType.
        /// </summary>
        private bool ValidateSortCharacter(char value)
        {
            if (_comparison.Length == 0)
            {
                if (value == 'A' | value == 'D')
                {
                    return true;
                }
                return false;
            }
            if (_comparison.Length == 1)
            {
                if (value == 'S' | value == 'E')
                {
                    return true;
                }
                return false;
            }
            if (_comparison.Length == 2)
            {
                if (value == 'C' | value == 'S')
                {
                    return true;
                }
                return false;
            }
            if (_comparison.Length == 3)
            {
                if (value == 'C')
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }

    /// <summary>
    /// Walks an upper-cased copy of the text so that keyword and operator matching does not depend
    /// on the input's case; field names come out upper-cased too.
    /// </summary>
    internal class CharacterProvider
    {
        private int _length;
        private int _position;
        private string _text;

        public CharacterProvider(string text)
        {
            // Upper-cases with the invariant culture, so the result does not depend on the user's
            // locale; text must not be null.
            _text = text.ToUpper(CultureInfo.InvariantCulture);
            _length = _text.Length;
        }

        public char Character
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Past the end it returns '\0' as an end marker instead of throwing. Reading does
                // not advance, so a caller reads a character and then calls MoveNext.
                if (!(_position < _length))
                {
                    return '\0';
                }
                return _text[_position];
            }
        }

        public void MoveNext()
        {
            // There is no bound check here; Character handles positions past the end.
            _position++;
        }
    }
}
