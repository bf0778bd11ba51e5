namespace TemplateObjet
{
	/// <summary>
	/// A long task: Execute runs it, and the task calls CancelCheck at each step.
	/// </summary>
	public abstract class ProgressTraitment
	{
		private ProgressTraitment Parent;

		protected abstract void Traitment();

		public void Execute(ProgressTraitment Parent)
		{
			this.Parent = Parent;
			Traitment();
		}

		public virtual void CancelCheck()
		{
			if (Parent != null)
				Parent.CancelCheck();
		}
	}
}
