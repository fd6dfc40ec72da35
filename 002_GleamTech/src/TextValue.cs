/*
 * Immutable pair of a Text and a Value with value equality over both fields under the default
 * comparers. Objects of other types, or with other type arguments, are never equal to it.
 */
using System;

using System.CodeDom.Compiler;
using System.Diagnostics;

using System.Collections.Generic;

internal sealed class TextValue<T0, T1>
{

    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 text;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 value;
    
    public T0 Text
{
        get { return text; }
	
        }
    
    public T1 Value
{
        get { return value; }
	
        }
	

    [DebuggerHidden]
    public TextValue(T0 Text, T1 Value)
    {
        this.text = Text;
        this.value = Value;
    }

    [DebuggerHidden]
    public override bool Equals(object value)
    {
        TextValue<T0, T1> that = value as TextValue<T0, T1>;
        return (this == that) || (that != null && EqualityComparer<T0>.Default.Equals(this.text, that.text) && EqualityComparer<T1>.Default.Equals(this.value, that.value));
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Combines both field hashes by multiply-and-add under unchecked, so overflow wraps; a
        // null field hashes as 0.
        return unchecked(((-240646018 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.text)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.value)));
    }

    [DebuggerHidden]
    public override string ToString()
    {
        string buf = "{{ Text = {0}, Value = {1} }}";
        // Null fields are passed as null, which string.Format prints as empty. The doubled braces
        // print literal braces, so Text "a" and Value 1 give { Text = a, Value = 1 }.
        object[] vars = new object[] { this.text != null ? this.text.ToString() : null, this.value != null ? this.value.ToString() : null };
        return string.Format(null, buf, vars);
    }
}
