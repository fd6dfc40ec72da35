/*
 * Immutable pair of a Success and a Result value with value equality. Two instances are equal when
 * both fields compare equal under the default comparers, and the hash combines both field hashes.
 */
using System;

using System.CodeDom.Compiler;
using System.Diagnostics;

using System.Collections.Generic;

internal sealed class Outcome<T0, T1>
{

    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 success;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 result;
    
    public T0 Success
{
        get { return success; }
	
        }
    
    public T1 Result
{
        get { return result; }
	
        }
	

    [DebuggerHidden]
    public Outcome(T0 Success, T1 Result)
    {
        this.success = Success;
        this.result = Result;
    }

    [DebuggerHidden]
    public override bool Equals(object value)
    {
        Outcome<T0, T1> that = value as Outcome<T0, T1>;
        // The reference check covers the same instance. The 'as' cast yields null for other types,
        // including Outcome with other type arguments, so those compare unequal.
        return (this == that) || (that != null && EqualityComparer<T0>.Default.Equals(this.success, that.success) && EqualityComparer<T1>.Default.Equals(this.result, that.result));
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Multiply-and-add over both field hashes. Unchecked lets the arithmetic wrap on overflow,
        // and a null field hashes as 0 through the default comparer.
        return unchecked(((-929243446 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.success)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.result)));
    }

    [DebuggerHidden]
    public override string ToString()
    {
        string buf = "{{ Success = {0}, Result = {1} }}";
        object[] vars = new object[] { this.success != null ? this.success.ToString() : null, this.result != null ? this.result.ToString() : null };
        return string.Format(null, buf, vars);
    }
}
