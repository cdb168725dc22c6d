/*
 * Raises ButtonClicked with the view's SubmissionList when the view is tapped, wrapping that model
 * in event args; taps are ignored while the binding context holds any other type.
 */
using LantaVia.ApiService.NetworkModels;


namespace LantaVia.CustomViews;



public class ViewUploadededAnswerSheetEventArgs:EventArgs
{
	public SubmissionList model{get;}

	public ViewUploadededAnswerSheetEventArgs(SubmissionList vm):base()
	{
		model=vm;
	}

}
public partial class ViewUploadedAnswerSheet : ContentView
{
	public event EventHandler<ViewUploadededAnswerSheetEventArgs> ButtonClicked;

	public ViewUploadedAnswerSheet()
	{
		InitializeComponent();
	}

	private void OnButtonClicked(object sender, TappedEventArgs e)
	{
		if (BindingContext is SubmissionList model)
			ButtonClicked?.Invoke(this, new ViewUploadededAnswerSheetEventArgs(model));
	}
}
