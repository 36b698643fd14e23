using System;

namespace rxo220k {
	/**
	 * Cloneable object that pairs a key with the command it belongs to.
	 */
internal sealed class IIW : IKf {

	/**
	 * The command.
	 */
	public IlU Q;
	/**
	 * The key.
	 */
	public string u = "";

	/// <summary>
	/// Pairs a key with the command it belongs to; the clone copies the key and the command
	/// reference, not the command itself.
	/// </summary>
	public IIW(String key, IlU command) {
		u = key;
		this.Q = command;
	}

	public override Object Clone() {
				return new IIW(u, Q);
		}
	}
}
