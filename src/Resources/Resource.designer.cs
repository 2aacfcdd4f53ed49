namespace PelsaTra
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int activity_main = 2131427328;
            public const int lprocessar = 2131427329;
            public const int tMyListView = 2131427330;
            public const int tinput = 2131427331;
            public const int tshowmessage = 2131427332;
        }

        public partial class Id
        {
            public const int bencerrar = 2131230720;
            public const int bpendente = 2131230721;
            public const int bpesquisa = 2131230722;
            public const int button_ok = 2131230723;
            public const int edittext_input = 2131230724;
            public const int lpedidos = 2131230725;
            public const int te1 = 2131230726;
            public const int te2 = 2131230727;
            public const int te3 = 2131230728;
            public const int te4 = 2131230729;
            public const int textview_message = 2131230730;
            public const int txtcnpj = 2131230731;
            public const int txtlimite = 2131230732;
            public const int txtrazao = 2131230733;
            public const int txtsistema = 2131230734;
        }
    }
}
