/*
 * Lets a derived class read and write its own public fields by position, or look one up by name,
 * using the GetFields array fetched again on every call.
 */
using System.Reflection;

public class ReflectionData
{
  public bool setFieldValue(int index, object value)
  {
    var fields = this.GetType().GetFields();
    // Only the upper bound is checked, so a negative index is not caught here.
    if (index >= fields.Length) return false;

    fields[index].SetValue(this, value);
    return true;
  }

  public T getFieldValue<T>(int index)
  {
    var fields = this.GetType().GetFields();
    if (index >= fields.Length) return default(T);

    // The cast throws if the stored value is not a T.
    return (T)fields[index].GetValue(this);
  }

  public object getFieldValue(int index)
  {
    var fields = this.GetType().GetFields();
    if (index >= fields.Length) return null;

    return fields[index].GetValue(this);
  }

  public FieldInfo getFiled(int index)
  {
    var fields = this.GetType().GetFields();
    if (index >= fields.Length) return null;

    return fields[index];
  }

  public FieldInfo getFiled(string name)
  {
    var fields = this.GetType().GetFields();
    foreach (var field in fields)
    {
      if (name == field.Name)
        return field;
    }

    return null;
  }
}
