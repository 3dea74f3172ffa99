/*
 * Edits the input mask of a FIELD_Fields record. Buttons append one mask character at a time or
 * delete the last character or the whole mask. The text box is limited to the repository's maximum
 * length for the FIELD_InputMask column. The edited text is written back to the passed record only
 * on OK, and Cancel closes without changing it.
 */
namespace WELRORA.CondorSigma
{
	using System.Windows;
    using WELRORA.SPCDatabase;

    public partial class WindowInputMask : Window
	{
		private FIELD_Fields _field;
		public WindowInputMask()
		{
			InitializeComponent();
        }

        public WindowInputMask(Window owner, IDataRepository repository, FIELD_Fields field)
			: this()
		{
			Owner = owner;
			_field = field;
			textInputMask.MaxLength = repository.GetMaxLength(typeof(FIELD_Fields), "FIELD_InputMask");
			textInputMask.Text = _field.FIELD_InputMask;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
			_field.FIELD_InputMask = textInputMask.Text;
			Close();
        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
			Close();
        }

        private void ButtonDelMask_Click(object sender, RoutedEventArgs e)
        {
			textInputMask.Text = "";
        }

        private void ButtonDelChar_Click(object sender, RoutedEventArgs e)
        {
			// The length check stops Substring from being called with a length of -1 when the mask
			// is empty.
			if(textInputMask.Text.Length> 0)
				textInputMask.Text = textInputMask.Text.Substring(0, textInputMask.Text.Length - 1);
        }

        private void ButtonAddAny_Click(object sender, RoutedEventArgs e)
        {
			textInputMask.Text = textInputMask.Text + "C";
        }

        private void ButtonAddChar_Click(object sender, RoutedEventArgs e)
        {
			textInputMask.Text = textInputMask.Text + "L";
        }

        private void ButtonAddDig_Click(object sender, RoutedEventArgs e)
        {
			textInputMask.Text = textInputMask.Text + "0";
        }

        private void ButtonUppShift_Click(object sender, RoutedEventArgs e)
        {
			textInputMask.Text = textInputMask.Text + ">";
        }

        private void ButtonLowShift_Click(object sender, RoutedEventArgs e)
        {
			textInputMask.Text = textInputMask.Text + "<";
        }

        private void ButtonDisShift_Click(object sender, RoutedEventArgs e)
        {
			textInputMask.Text = textInputMask.Text + "|";
        }
    }
}
