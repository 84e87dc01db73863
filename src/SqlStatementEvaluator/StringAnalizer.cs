/*
 * Splits a SQL statement part into StringParts by feeding its characters one at a time to the
 * current StringPart. When that part reports itself ready, it is stored and the next one starts.
 * Comparison and LIKE parts take their parameter value from the values passed to the constructor,
 * chosen by each part's parameter index.
 */
using System;
using System.Collections.ObjectModel;

namespace Silverlight.SqlStatementEvaluator
{
  internal class StringAnalizer
  {
    private CharacterProvider _characterProvider;

    private object[] _values;

    public StringAnalizer(string text, SqlStatementPartEnum sqlStatementPart, params object[] values)
    {
      if (string.IsNullOrEmpty(text))
      {
        throw new ArgumentNullException("text");
      }
      _characterProvider = new CharacterProvider(text);
      _stringParts = new Collection<StringPart>();
      _sqlStatementPart = sqlStatementPart;
      _values = values;
    }

    private Collection<StringPart> _stringParts;

    private void AddToCollection(ref StringPart stringPart)
    {
      AssignValue(ref stringPart);
      stringPart.AddedToCollection = true;
      _stringParts.Add(stringPart);
    }

    private void AssignValue(ref StringPart stringPart)
    {
      if (stringPart.Type == StringPartType.Equal || stringPart.Type == StringPartType.Grater || stringPart.Type == StringPartType.GraterOrEqual || stringPart.Type == StringPartType.Less || stringPart.Type == StringPartType.LessOrEqual || stringPart.Type == StringPartType.Like)
      {
        stringPart.Parameter = _values[stringPart.ParameterIndex];
      }
    }

    private SqlStatementPartEnum _sqlStatementPart;

    public Collection<StringPart> Analize()
    {
      StringPart stringPart = new StringPart(_sqlStatementPart);
      char item = _characterProvider.Character;
      while (item != 0)
      {
        stringPart.Character = item;
        if (stringPart.Ready)
        {
          // The next part takes the finished part's NextPartText as its field name, and it is
          // created before the finished part is stored.
          var nextStringPart = new StringPart(_sqlStatementPart);
          nextStringPart.FieldName = stringPart.NextPartText;
          AddToCollection(ref stringPart);
          stringPart = nextStringPart;
        }
        _characterProvider.MoveNext();
        item = _characterProvider.Character;
      }
      // Once the zero character ends the input, a part that holds a field name but was never
      // stored is forced ready and added, so the statement's last part is kept.
      if (!stringPart.AddedToCollection & stringPart.FieldName.Length > 0)
      {
        stringPart.Ready = true;
        AddToCollection(ref stringPart);
      }
      return _stringParts;
    }
  }
}
