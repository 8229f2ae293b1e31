namespace xamlSpinnersWPF
{
    /// <summary>
    /// Interaction logic for ucSpinnerCogs.xaml: a turning cog, animated by the markup itself.
    /// </summary>
    public partial class ucSpinnerCogs
    {
        public ucSpinnerCogs()
        {
            this.InitializeComponent();
        }
    }
}
