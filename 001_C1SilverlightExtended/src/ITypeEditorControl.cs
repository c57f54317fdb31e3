using System.ComponentModel;

namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Editor that can be attached to a property shown in a <see cref="C1PropertyGrid"/>.
	/// </summary>
	public interface ITypeEditorControl
	{
		bool Supports(PropertyAttribute Property);
		void Attach(PropertyAttribute property);
		void Detach(PropertyAttribute property);
		/// <summary>
		/// Returns a new editor set up like this one.
		/// </summary>
		ITypeEditorControl Create();
		event PropertyChangedEventHandler ValueChanged;
	}
}
