namespace DRANOZA.Web.Localization.Resources {
    public partial class FittingLanguage {
        
        public static string _3575 {
            get {
                return ResourceManager.GetString("3575", resourceCulture);
            }
        }
        
        public static string _3576 {
            get {
                return ResourceManager.GetString("3576", resourceCulture);
            }
        }
        
        public static string _3577 {
            get {
                return ResourceManager.GetString("3577", resourceCulture);
            }
        }
        
        public static string _3578 {
            get {
                return ResourceManager.GetString("3578", resourceCulture);
            }
        }
        
        public static string _3579 {
            get {
                return ResourceManager.GetString("3579", resourceCulture);
            }
        }
        
        public static string _3580 {
            get {
                return ResourceManager.GetString("3580", resourceCulture);
            }
        }
        
        public static string _3581 {
            get {
                return ResourceManager.GetString("3581", resourceCulture);
            }
        }
        
        public static string _3582 {
            get {
                return ResourceManager.GetString("3582", resourceCulture);
            }
        }
        
        public static string _3584 {
            get {
                return ResourceManager.GetString("3584", resourceCulture);
            }
        }
        
        public static string _3587 {
            get {
                return ResourceManager.GetString("3587", resourceCulture);
            }
        }
        
        public static string _3588 {
            get {
                return ResourceManager.GetString("3588", resourceCulture);
            }
        }
        
        public static string _3589 {
            get {
                return ResourceManager.GetString("3589", resourceCulture);
            }
        }
        
        public static string _3590 {
            get {
                return ResourceManager.GetString("3590", resourceCulture);
            }
        }
        
        public static string _3591 {
            get {
                return ResourceManager.GetString("3591", resourceCulture);
            }
        }
        
        public static string _36 {
            get {
                return ResourceManager.GetString("36", resourceCulture);
            }
        }
        
        public static string _3606 {
            get {
                return ResourceManager.GetString("3606", resourceCulture);
            }
        }
        
        public static string _3608 {
            get {
                return ResourceManager.GetString("3608", resourceCulture);
            }
        }
        
        public static string _3609 {
            get {
                return ResourceManager.GetString("3609", resourceCulture);
            }
        }
        
        public static string _3624 {
            get {
                return ResourceManager.GetString("3624", resourceCulture);
            }
        }
        
        public static string _3625 {
            get {
                return ResourceManager.GetString("3625", resourceCulture);
            }
        }
        
        public static string _3626 {
            get {
                return ResourceManager.GetString("3626", resourceCulture);
            }
        }
        
        public static string _3627 {
            get {
                return ResourceManager.GetString("3627", resourceCulture);
            }
        }
        
        public static string _3628 {
            get {
                return ResourceManager.GetString("3628", resourceCulture);
            }
        }
        
        public static string _3629 {
            get {
                return ResourceManager.GetString("3629", resourceCulture);
            }
        }
        
        public static string _3630 {
            get {
                return ResourceManager.GetString("3630", resourceCulture);
            }
        }
        
        public static string _3631 {
            get {
                return ResourceManager.GetString("3631", resourceCulture);
            }
        }
        
        public static string _3633 {
            get {
                return ResourceManager.GetString("3633", resourceCulture);
            }
        }
        
        public static string _3635 {
            get {
                return ResourceManager.GetString("3635", resourceCulture);
            }
        }
        
        public static string _3636 {
            get {
                return ResourceManager.GetString("3636", resourceCulture);
            }
        }
        
        public static string _3637 {
            get {
                return ResourceManager.GetString("3637", resourceCulture);
            }
        }
        
        public static string _3638 {
            get {
                return ResourceManager.GetString("3638", resourceCulture);
            }
        }
        
        public static string _3639 {
            get {
                return ResourceManager.GetString("3639", resourceCulture);
            }
        }
        
        public static string _3640 {
            get {
                return ResourceManager.GetString("3640", resourceCulture);
            }
        }
        
        public static string _3642 {
            get {
                return ResourceManager.GetString("3642", resourceCulture);
            }
        }
        
        public static string _3644 {
            get {
                return ResourceManager.GetString("3644", resourceCulture);
            }
        }
        
        public static string _3645 {
            get {
                return ResourceManager.GetString("3645", resourceCulture);
            }
        }
        
        public static string _3646 {
            get {
                return ResourceManager.GetString("3646", resourceCulture);
            }
        }
        
        public static string _3647 {
            get {
                return ResourceManager.GetString("3647", resourceCulture);
            }
        }
        
        public static string _3648 {
            get {
                return ResourceManager.GetString("3648", resourceCulture);
            }
        }
        
        public static string _3649 {
            get {
                return ResourceManager.GetString("3649", resourceCulture);
            }
        }
        
        public static string _3650 {
            get {
                return ResourceManager.GetString("3650", resourceCulture);
            }
        }
        
        public static string _3652 {
            get {
                return ResourceManager.GetString("3652", resourceCulture);
            }
        }
        
        public static string _3654 {
            get {
                return ResourceManager.GetString("3654", resourceCulture);
            }
        }
        
        public static string _3655 {
            get {
                return ResourceManager.GetString("3655", resourceCulture);
            }
        }
        
        public static string _3656 {
            get {
                return ResourceManager.GetString("3656", resourceCulture);
            }
        }
        
        public static string _3657 {
            get {
                return ResourceManager.GetString("3657", resourceCulture);
            }
        }
        
        public static string _3658 {
            get {
                return ResourceManager.GetString("3658", resourceCulture);
            }
        }
        
        public static string _3659 {
            get {
                return ResourceManager.GetString("3659", resourceCulture);
            }
        }
        
        public static string _3660 {
            get {
                return ResourceManager.GetString("3660", resourceCulture);
            }
        }
        
        public static string _3662 {
            get {
                return ResourceManager.GetString("3662", resourceCulture);
            }
        }
        
        public static string _3663 {
            get {
                return ResourceManager.GetString("3663", resourceCulture);
            }
        }
        
        public static string _3665 {
            get {
                return ResourceManager.GetString("3665", resourceCulture);
            }
        }
        
        public static string _3666 {
            get {
                return ResourceManager.GetString("3666", resourceCulture);
            }
        }
        
        public static string _3667 {
            get {
                return ResourceManager.GetString("3667", resourceCulture);
            }
        }
        
        public static string _3668 {
            get {
                return ResourceManager.GetString("3668", resourceCulture);
            }
        }
        
        public static string _3669 {
            get {
                return ResourceManager.GetString("3669", resourceCulture);
            }
        }
        
        public static string _3671 {
            get {
                return ResourceManager.GetString("3671", resourceCulture);
            }
        }
        
        public static string _3672 {
            get {
                return ResourceManager.GetString("3672", resourceCulture);
            }
        }
        
        public static string _3675 {
            get {
                return ResourceManager.GetString("3675", resourceCulture);
            }
        }
        
        public static string _3680 {
            get {
                return ResourceManager.GetString("3680", resourceCulture);
            }
        }
        
        public static string _3681 {
            get {
                return ResourceManager.GetString("3681", resourceCulture);
            }
        }
        
        public static string _3682 {
            get {
                return ResourceManager.GetString("3682", resourceCulture);
            }
        }
        
        public static string _3689 {
            get {
                return ResourceManager.GetString("3689", resourceCulture);
            }
        }
        
        public static string _3691 {
            get {
                return ResourceManager.GetString("3691", resourceCulture);
            }
        }
        
        public static string _3692 {
            get {
                return ResourceManager.GetString("3692", resourceCulture);
            }
        }
        
        public static string _3697 {
            get {
                return ResourceManager.GetString("3697", resourceCulture);
            }
        }
        
        public static string _3698 {
            get {
                return ResourceManager.GetString("3698", resourceCulture);
            }
        }
        
        public static string _3699 {
            get {
                return ResourceManager.GetString("3699", resourceCulture);
            }
        }
        
        public static string _37 {
            get {
                return ResourceManager.GetString("37", resourceCulture);
            }
        }
        
        public static string _3701 {
            get {
                return ResourceManager.GetString("3701", resourceCulture);
            }
        }
        
        public static string _3707 {
            get {
                return ResourceManager.GetString("3707", resourceCulture);
            }
        }
        
        public static string _3713 {
            get {
                return ResourceManager.GetString("3713", resourceCulture);
            }
        }
        
        public static string _3717 {
            get {
                return ResourceManager.GetString("3717", resourceCulture);
            }
        }
        
        public static string _3718 {
            get {
                return ResourceManager.GetString("3718", resourceCulture);
            }
        }
        
        public static string _3726 {
            get {
                return ResourceManager.GetString("3726", resourceCulture);
            }
        }
        
        public static string _3727 {
            get {
                return ResourceManager.GetString("3727", resourceCulture);
            }
        }
        
        public static string _3733 {
            get {
                return ResourceManager.GetString("3733", resourceCulture);
            }
        }
        
        public static string _3734 {
            get {
                return ResourceManager.GetString("3734", resourceCulture);
            }
        }
        
        public static string _3735 {
            get {
                return ResourceManager.GetString("3735", resourceCulture);
            }
        }
        
        public static string _3737 {
            get {
                return ResourceManager.GetString("3737", resourceCulture);
            }
        }
        
        public static string _3741 {
            get {
                return ResourceManager.GetString("3741", resourceCulture);
            }
        }
        
        public static string _3743 {
            get {
                return ResourceManager.GetString("3743", resourceCulture);
            }
        }
        
        public static string _3750 {
            get {
                return ResourceManager.GetString("3750", resourceCulture);
            }
        }
        
        public static string _3752 {
            get {
                return ResourceManager.GetString("3752", resourceCulture);
            }
        }
        
        public static string _3757 {
            get {
                return ResourceManager.GetString("3757", resourceCulture);
            }
        }
        
        public static string _3758 {
            get {
                return ResourceManager.GetString("3758", resourceCulture);
            }
        }
        
        public static string _3759 {
            get {
                return ResourceManager.GetString("3759", resourceCulture);
            }
        }
        
        public static string _3760 {
            get {
                return ResourceManager.GetString("3760", resourceCulture);
            }
        }
        
        public static string _3761 {
            get {
                return ResourceManager.GetString("3761", resourceCulture);
            }
        }
        
        public static string _3762 {
            get {
                return ResourceManager.GetString("3762", resourceCulture);
            }
        }
        
        public static string _3763 {
            get {
                return ResourceManager.GetString("3763", resourceCulture);
            }
        }
        
        public static string _3764 {
            get {
                return ResourceManager.GetString("3764", resourceCulture);
            }
        }
        
        public static string _3765 {
            get {
                return ResourceManager.GetString("3765", resourceCulture);
            }
        }
        
        public static string _3766 {
            get {
                return ResourceManager.GetString("3766", resourceCulture);
            }
        }
        
        public static string _3771 {
            get {
                return ResourceManager.GetString("3771", resourceCulture);
            }
        }
        
        public static string _3772 {
            get {
                return ResourceManager.GetString("3772", resourceCulture);
            }
        }
        
        public static string _3773 {
            get {
                return ResourceManager.GetString("3773", resourceCulture);
            }
        }
        
        public static string _3775 {
            get {
                return ResourceManager.GetString("3775", resourceCulture);
            }
        }
        
        public static string _3781 {
            get {
                return ResourceManager.GetString("3781", resourceCulture);
            }
        }
        
        public static string _3782 {
            get {
                return ResourceManager.GetString("3782", resourceCulture);
            }
        }
        
        public static string _3784 {
            get {
                return ResourceManager.GetString("3784", resourceCulture);
            }
        }
        
        public static string _3787 {
            get {
                return ResourceManager.GetString("3787", resourceCulture);
            }
        }
        
        public static string _3794 {
            get {
                return ResourceManager.GetString("3794", resourceCulture);
            }
        }
        
        public static string _38 {
            get {
                return ResourceManager.GetString("38", resourceCulture);
            }
        }
        
        public static string _3801 {
            get {
                return ResourceManager.GetString("3801", resourceCulture);
            }
        }
        
        public static string _3802 {
            get {
                return ResourceManager.GetString("3802", resourceCulture);
            }
        }
        
        public static string _3804 {
            get {
                return ResourceManager.GetString("3804", resourceCulture);
            }
        }
        
        public static string _3805 {
            get {
                return ResourceManager.GetString("3805", resourceCulture);
            }
        }
        
        public static string _3806 {
            get {
                return ResourceManager.GetString("3806", resourceCulture);
            }
        }
        
        public static string _3807 {
            get {
                return ResourceManager.GetString("3807", resourceCulture);
            }
        }
        
        public static string _3808 {
            get {
                return ResourceManager.GetString("3808", resourceCulture);
            }
        }
        
        public static string _3809 {
            get {
                return ResourceManager.GetString("3809", resourceCulture);
            }
        }
        
        public static string _3810 {
            get {
                return ResourceManager.GetString("3810", resourceCulture);
            }
        }
        
        public static string _3811 {
            get {
                return ResourceManager.GetString("3811", resourceCulture);
            }
        }
        
        public static string _3813 {
            get {
                return ResourceManager.GetString("3813", resourceCulture);
            }
        }
        
        public static string _3815 {
            get {
                return ResourceManager.GetString("3815", resourceCulture);
            }
        }
        
        public static string _3816 {
            get {
                return ResourceManager.GetString("3816", resourceCulture);
            }
        }
        
        public static string _3817 {
            get {
                return ResourceManager.GetString("3817", resourceCulture);
            }
        }
        
        public static string _3818 {
            get {
                return ResourceManager.GetString("3818", resourceCulture);
            }
        }
        
        public static string _3819 {
            get {
                return ResourceManager.GetString("3819", resourceCulture);
            }
        }
        
        public static string _3820 {
            get {
                return ResourceManager.GetString("3820", resourceCulture);
            }
        }
        
        public static string _3821 {
            get {
                return ResourceManager.GetString("3821", resourceCulture);
            }
        }
        
        public static string _3823 {
            get {
                return ResourceManager.GetString("3823", resourceCulture);
            }
        }
        
        public static string _3824 {
            get {
                return ResourceManager.GetString("3824", resourceCulture);
            }
        }
        
        public static string _3827 {
            get {
                return ResourceManager.GetString("3827", resourceCulture);
            }
        }
        
        public static string _3828 {
            get {
                return ResourceManager.GetString("3828", resourceCulture);
            }
        }
        
        public static string _3834 {
            get {
                return ResourceManager.GetString("3834", resourceCulture);
            }
        }
        
        public static string _3836 {
            get {
                return ResourceManager.GetString("3836", resourceCulture);
            }
        }
        
        public static string _3837 {
            get {
                return ResourceManager.GetString("3837", resourceCulture);
            }
        }
        
        public static string _3840 {
            get {
                return ResourceManager.GetString("3840", resourceCulture);
            }
        }
        
        public static string _3841 {
            get {
                return ResourceManager.GetString("3841", resourceCulture);
            }
        }
        
        public static string _3842 {
            get {
                return ResourceManager.GetString("3842", resourceCulture);
            }
        }
        
        public static string _3843 {
            get {
                return ResourceManager.GetString("3843", resourceCulture);
            }
        }
        
        public static string _3844 {
            get {
                return ResourceManager.GetString("3844", resourceCulture);
            }
        }
        
        public static string _3845 {
            get {
                return ResourceManager.GetString("3845", resourceCulture);
            }
        }
        
        public static string _3848 {
            get {
                return ResourceManager.GetString("3848", resourceCulture);
            }
        }
        
        public static string _3849 {
            get {
                return ResourceManager.GetString("3849", resourceCulture);
            }
        }
        
        public static string _3854 {
            get {
                return ResourceManager.GetString("3854", resourceCulture);
            }
        }
        
        public static string _3855 {
            get {
                return ResourceManager.GetString("3855", resourceCulture);
            }
        }
        
        public static string _3856 {
            get {
                return ResourceManager.GetString("3856", resourceCulture);
            }
        }
        
        public static string _3858 {
            get {
                return ResourceManager.GetString("3858", resourceCulture);
            }
        }
        
        public static string _3859 {
            get {
                return ResourceManager.GetString("3859", resourceCulture);
            }
        }
        
        public static string _3860 {
            get {
                return ResourceManager.GetString("3860", resourceCulture);
            }
        }
        
        public static string _3862 {
            get {
                return ResourceManager.GetString("3862", resourceCulture);
            }
        }
        
        public static string _3864 {
            get {
                return ResourceManager.GetString("3864", resourceCulture);
            }
        }
        
        public static string _3865 {
            get {
                return ResourceManager.GetString("3865", resourceCulture);
            }
        }
        
        public static string _3866 {
            get {
                return ResourceManager.GetString("3866", resourceCulture);
            }
        }
        
        public static string _3867 {
            get {
                return ResourceManager.GetString("3867", resourceCulture);
            }
        }
        
        public static string _3868 {
            get {
                return ResourceManager.GetString("3868", resourceCulture);
            }
        }
        
        public static string _3869 {
            get {
                return ResourceManager.GetString("3869", resourceCulture);
            }
        }
        
        public static string _3870 {
            get {
                return ResourceManager.GetString("3870", resourceCulture);
            }
        }
        
        public static string _3871 {
            get {
                return ResourceManager.GetString("3871", resourceCulture);
            }
        }
        
        public static string _3872 {
            get {
                return ResourceManager.GetString("3872", resourceCulture);
            }
        }
        
        public static string _3873 {
            get {
                return ResourceManager.GetString("3873", resourceCulture);
            }
        }
        
        public static string _3874 {
            get {
                return ResourceManager.GetString("3874", resourceCulture);
            }
        }
        
        public static string _3875 {
            get {
                return ResourceManager.GetString("3875", resourceCulture);
            }
        }
        
        public static string _3876 {
            get {
                return ResourceManager.GetString("3876", resourceCulture);
            }
        }
        
        public static string _3877 {
            get {
                return ResourceManager.GetString("3877", resourceCulture);
            }
        }
        
        public static string _3878 {
            get {
                return ResourceManager.GetString("3878", resourceCulture);
            }
        }
        
        public static string _3879 {
            get {
                return ResourceManager.GetString("3879", resourceCulture);
            }
        }
        
        public static string _3880 {
            get {
                return ResourceManager.GetString("3880", resourceCulture);
            }
        }
        
        public static string _3883 {
            get {
                return ResourceManager.GetString("3883", resourceCulture);
            }
        }
        
        public static string _3894 {
            get {
                return ResourceManager.GetString("3894", resourceCulture);
            }
        }
        
        public static string _3898 {
            get {
                return ResourceManager.GetString("3898", resourceCulture);
            }
        }
        
        public static string _39 {
            get {
                return ResourceManager.GetString("39", resourceCulture);
            }
        }
        
        public static string _3901 {
            get {
                return ResourceManager.GetString("3901", resourceCulture);
            }
        }
        
        public static string _3902 {
            get {
                return ResourceManager.GetString("3902", resourceCulture);
            }
        }
        
        public static string _3903 {
            get {
                return ResourceManager.GetString("3903", resourceCulture);
            }
        }
        
        public static string _3912 {
            get {
                return ResourceManager.GetString("3912", resourceCulture);
            }
        }
        
        public static string _3916 {
            get {
                return ResourceManager.GetString("3916", resourceCulture);
            }
        }
        
        public static string _3922 {
            get {
                return ResourceManager.GetString("3922", resourceCulture);
            }
        }
        
        public static string _3925 {
            get {
                return ResourceManager.GetString("3925", resourceCulture);
            }
        }
        
        public static string _3926 {
            get {
                return ResourceManager.GetString("3926", resourceCulture);
            }
        }
        
        public static string _3927 {
            get {
                return ResourceManager.GetString("3927", resourceCulture);
            }
        }
        
        public static string _3928 {
            get {
                return ResourceManager.GetString("3928", resourceCulture);
            }
        }
        
        public static string _3929 {
            get {
                return ResourceManager.GetString("3929", resourceCulture);
            }
        }
        
        public static string _3930 {
            get {
                return ResourceManager.GetString("3930", resourceCulture);
            }
        }
        
        public static string _3932 {
            get {
                return ResourceManager.GetString("3932", resourceCulture);
            }
        }
        
        public static string _3934 {
            get {
                return ResourceManager.GetString("3934", resourceCulture);
            }
        }
        
        public static string _3935 {
            get {
                return ResourceManager.GetString("3935", resourceCulture);
            }
        }
        
        public static string _3936 {
            get {
                return ResourceManager.GetString("3936", resourceCulture);
            }
        }
        
        public static string _3937 {
            get {
                return ResourceManager.GetString("3937", resourceCulture);
            }
        }
        
        public static string _3939 {
            get {
                return ResourceManager.GetString("3939", resourceCulture);
            }
        }
        
        public static string _3940 {
            get {
                return ResourceManager.GetString("3940", resourceCulture);
            }
        }
        
        public static string _3941 {
            get {
                return ResourceManager.GetString("3941", resourceCulture);
            }
        }
        
        public static string _3942 {
            get {
                return ResourceManager.GetString("3942", resourceCulture);
            }
        }
        
        public static string _3943 {
            get {
                return ResourceManager.GetString("3943", resourceCulture);
            }
        }
        
        public static string _3947 {
            get {
                return ResourceManager.GetString("3947", resourceCulture);
            }
        }
        
        public static string _3952 {
            get {
                return ResourceManager.GetString("3952", resourceCulture);
            }
        }
        
        public static string _3954 {
            get {
                return ResourceManager.GetString("3954", resourceCulture);
            }
        }
        
        public static string _3961 {
            get {
                return ResourceManager.GetString("3961", resourceCulture);
            }
        }
        
        public static string _3962 {
            get {
                return ResourceManager.GetString("3962", resourceCulture);
            }
        }
        
        public static string _3963 {
            get {
                return ResourceManager.GetString("3963", resourceCulture);
            }
        }
        
        public static string _3964 {
            get {
                return ResourceManager.GetString("3964", resourceCulture);
            }
        }
        
        public static string _3965 {
            get {
                return ResourceManager.GetString("3965", resourceCulture);
            }
        }
        
        public static string _3967 {
            get {
                return ResourceManager.GetString("3967", resourceCulture);
            }
        }
        
        public static string _3970 {
            get {
                return ResourceManager.GetString("3970", resourceCulture);
            }
        }
        
        public static string _3976 {
            get {
                return ResourceManager.GetString("3976", resourceCulture);
            }
        }
        
        public static string _3985 {
            get {
                return ResourceManager.GetString("3985", resourceCulture);
            }
        }
        
        public static string _3991 {
            get {
                return ResourceManager.GetString("3991", resourceCulture);
            }
        }
        
        public static string _3992 {
            get {
                return ResourceManager.GetString("3992", resourceCulture);
            }
        }
        
        public static string _3993 {
            get {
                return ResourceManager.GetString("3993", resourceCulture);
            }
        }
        
        public static string _3994 {
            get {
                return ResourceManager.GetString("3994", resourceCulture);
            }
        }
        
        public static string _3995 {
            get {
                return ResourceManager.GetString("3995", resourceCulture);
            }
        }
        
        public static string _3996 {
            get {
                return ResourceManager.GetString("3996", resourceCulture);
            }
        }
        
        public static string _3999 {
            get {
                return ResourceManager.GetString("3999", resourceCulture);
            }
        }
        
        public static string _40 {
            get {
                return ResourceManager.GetString("40", resourceCulture);
            }
        }
        
        public static string _4000 {
            get {
                return ResourceManager.GetString("4000", resourceCulture);
            }
        }
        
        public static string _4001 {
            get {
                return ResourceManager.GetString("4001", resourceCulture);
            }
        }
        
        public static string _4003 {
            get {
                return ResourceManager.GetString("4003", resourceCulture);
            }
        }
        
        public static string _4008 {
            get {
                return ResourceManager.GetString("4008", resourceCulture);
            }
        }
        
        public static string _4009 {
            get {
                return ResourceManager.GetString("4009", resourceCulture);
            }
        }
        
        public static string _4010 {
            get {
                return ResourceManager.GetString("4010", resourceCulture);
            }
        }
        
        public static string _4011 {
            get {
                return ResourceManager.GetString("4011", resourceCulture);
            }
        }
        
        public static string _4015 {
            get {
                return ResourceManager.GetString("4015", resourceCulture);
            }
        }
        
        public static string _4016 {
            get {
                return ResourceManager.GetString("4016", resourceCulture);
            }
        }
        
        public static string _4017 {
            get {
                return ResourceManager.GetString("4017", resourceCulture);
            }
        }
        
        public static string _4020 {
            get {
                return ResourceManager.GetString("4020", resourceCulture);
            }
        }
        
        public static string _4021 {
            get {
                return ResourceManager.GetString("4021", resourceCulture);
            }
        }
        
        public static string _4023 {
            get {
                return ResourceManager.GetString("4023", resourceCulture);
            }
        }
        
        public static string _4024 {
            get {
                return ResourceManager.GetString("4024", resourceCulture);
            }
        }
        
        public static string _4025 {
            get {
                return ResourceManager.GetString("4025", resourceCulture);
            }
        }
        
        public static string _4026 {
            get {
                return ResourceManager.GetString("4026", resourceCulture);
            }
        }
        
        public static string _4027 {
            get {
                return ResourceManager.GetString("4027", resourceCulture);
            }
        }
        
        public static string _4028 {
            get {
                return ResourceManager.GetString("4028", resourceCulture);
            }
        }
        
        public static string _4029 {
            get {
                return ResourceManager.GetString("4029", resourceCulture);
            }
        }
        
        public static string _4030 {
            get {
                return ResourceManager.GetString("4030", resourceCulture);
            }
        }
        
        public static string _4031 {
            get {
                return ResourceManager.GetString("4031", resourceCulture);
            }
        }
        
        public static string _4032 {
            get {
                return ResourceManager.GetString("4032", resourceCulture);
            }
        }
        
        public static string _4033 {
            get {
                return ResourceManager.GetString("4033", resourceCulture);
            }
        }
        
        public static string _4034 {
            get {
                return ResourceManager.GetString("4034", resourceCulture);
            }
        }
        
        public static string _4036 {
            get {
                return ResourceManager.GetString("4036", resourceCulture);
            }
        }
        
        public static string _4037 {
            get {
                return ResourceManager.GetString("4037", resourceCulture);
            }
        }
        
        public static string _4038 {
            get {
                return ResourceManager.GetString("4038", resourceCulture);
            }
        }
        
        public static string _4039 {
            get {
                return ResourceManager.GetString("4039", resourceCulture);
            }
        }
        
        public static string _4041 {
            get {
                return ResourceManager.GetString("4041", resourceCulture);
            }
        }
        
        public static string _4043 {
            get {
                return ResourceManager.GetString("4043", resourceCulture);
            }
        }
        
        public static string _4049 {
            get {
                return ResourceManager.GetString("4049", resourceCulture);
            }
        }
        
        public static string _4050 {
            get {
                return ResourceManager.GetString("4050", resourceCulture);
            }
        }
        
        public static string _4052 {
            get {
                return ResourceManager.GetString("4052", resourceCulture);
            }
        }
        
        public static string _4053 {
            get {
                return ResourceManager.GetString("4053", resourceCulture);
            }
        }
        
        public static string _4055 {
            get {
                return ResourceManager.GetString("4055", resourceCulture);
            }
        }
        
        public static string _4056 {
            get {
                return ResourceManager.GetString("4056", resourceCulture);
            }
        }
        
        public static string _4079 {
            get {
                return ResourceManager.GetString("4079", resourceCulture);
            }
        }
        
        public static string _4091 {
            get {
                return ResourceManager.GetString("4091", resourceCulture);
            }
        }
        
        public static string _4094 {
            get {
                return ResourceManager.GetString("4094", resourceCulture);
            }
        }
        
        public static string _4095 {
            get {
                return ResourceManager.GetString("4095", resourceCulture);
            }
        }
        
        public static string _4096 {
            get {
                return ResourceManager.GetString("4096", resourceCulture);
            }
        }
        
        public static string _4098 {
            get {
                return ResourceManager.GetString("4098", resourceCulture);
            }
        }
        
        public static string _4099 {
            get {
                return ResourceManager.GetString("4099", resourceCulture);
            }
        }
        
        public static string _41 {
            get {
                return ResourceManager.GetString("41", resourceCulture);
            }
        }
        
        public static string _4100 {
            get {
                return ResourceManager.GetString("4100", resourceCulture);
            }
        }
        
        public static string _4101 {
            get {
                return ResourceManager.GetString("4101", resourceCulture);
            }
        }
        
        public static string _4102 {
            get {
                return ResourceManager.GetString("4102", resourceCulture);
            }
        }
        
        public static string _4103 {
            get {
                return ResourceManager.GetString("4103", resourceCulture);
            }
        }
        
        public static string _4104 {
            get {
                return ResourceManager.GetString("4104", resourceCulture);
            }
        }
        
        public static string _4105 {
            get {
                return ResourceManager.GetString("4105", resourceCulture);
            }
        }
        
        public static string _4106 {
            get {
                return ResourceManager.GetString("4106", resourceCulture);
            }
        }
        
        public static string _4107 {
            get {
                return ResourceManager.GetString("4107", resourceCulture);
            }
        }
        
        public static string _4108 {
            get {
                return ResourceManager.GetString("4108", resourceCulture);
            }
        }
        
        public static string _4109 {
            get {
                return ResourceManager.GetString("4109", resourceCulture);
            }
        }
        
        public static string _4110 {
            get {
                return ResourceManager.GetString("4110", resourceCulture);
            }
        }
        
        public static string _4111 {
            get {
                return ResourceManager.GetString("4111", resourceCulture);
            }
        }
        
        public static string _4112 {
            get {
                return ResourceManager.GetString("4112", resourceCulture);
            }
        }
        
        public static string _4113 {
            get {
                return ResourceManager.GetString("4113", resourceCulture);
            }
        }
        
        public static string _4114 {
            get {
                return ResourceManager.GetString("4114", resourceCulture);
            }
        }
        
        public static string _4115 {
            get {
                return ResourceManager.GetString("4115", resourceCulture);
            }
        }
        
        public static string _4116 {
            get {
                return ResourceManager.GetString("4116", resourceCulture);
            }
        }
        
        public static string _4117 {
            get {
                return ResourceManager.GetString("4117", resourceCulture);
            }
        }
        
        public static string _4118 {
            get {
                return ResourceManager.GetString("4118", resourceCulture);
            }
        }
        
        public static string _4119 {
            get {
                return ResourceManager.GetString("4119", resourceCulture);
            }
        }
        
        public static string _4120 {
            get {
                return ResourceManager.GetString("4120", resourceCulture);
            }
        }
        
        public static string _4121 {
            get {
                return ResourceManager.GetString("4121", resourceCulture);
            }
        }
        
        public static string _4122 {
            get {
                return ResourceManager.GetString("4122", resourceCulture);
            }
        }
        
        public static string _4123 {
            get {
                return ResourceManager.GetString("4123", resourceCulture);
            }
        }
        
        public static string _4124 {
            get {
                return ResourceManager.GetString("4124", resourceCulture);
            }
        }
        
        public static string _4125 {
            get {
                return ResourceManager.GetString("4125", resourceCulture);
            }
        }
        
        public static string _4127 {
            get {
                return ResourceManager.GetString("4127", resourceCulture);
            }
        }
        
        public static string _4128 {
            get {
                return ResourceManager.GetString("4128", resourceCulture);
            }
        }
        
        public static string _4129 {
            get {
                return ResourceManager.GetString("4129", resourceCulture);
            }
        }
        
        public static string _4130 {
            get {
                return ResourceManager.GetString("4130", resourceCulture);
            }
        }
        
        public static string _4131 {
            get {
                return ResourceManager.GetString("4131", resourceCulture);
            }
        }
        
        public static string _4132 {
            get {
                return ResourceManager.GetString("4132", resourceCulture);
            }
        }
        
        public static string _4133 {
            get {
                return ResourceManager.GetString("4133", resourceCulture);
            }
        }
        
        public static string _4134 {
            get {
                return ResourceManager.GetString("4134", resourceCulture);
            }
        }
        
        public static string _4135 {
            get {
                return ResourceManager.GetString("4135", resourceCulture);
            }
        }
        
        public static string _4136 {
            get {
                return ResourceManager.GetString("4136", resourceCulture);
            }
        }
        
        public static string _4137 {
            get {
                return ResourceManager.GetString("4137", resourceCulture);
            }
        }
        
        public static string _4151 {
            get {
                return ResourceManager.GetString("4151", resourceCulture);
            }
        }
        
        public static string _4152 {
            get {
                return ResourceManager.GetString("4152", resourceCulture);
            }
        }
        
        public static string _4157 {
            get {
                return ResourceManager.GetString("4157", resourceCulture);
            }
        }
        
        public static string _4158 {
            get {
                return ResourceManager.GetString("4158", resourceCulture);
            }
        }
        
        public static string _4161 {
            get {
                return ResourceManager.GetString("4161", resourceCulture);
            }
        }
        
        public static string _4164 {
            get {
                return ResourceManager.GetString("4164", resourceCulture);
            }
        }
        
        public static string _4167 {
            get {
                return ResourceManager.GetString("4167", resourceCulture);
            }
        }
        
        public static string _4175 {
            get {
                return ResourceManager.GetString("4175", resourceCulture);
            }
        }
        
        public static string _4183 {
            get {
                return ResourceManager.GetString("4183", resourceCulture);
            }
        }
        
        public static string _4188 {
            get {
                return ResourceManager.GetString("4188", resourceCulture);
            }
        }
        
        public static string _4189 {
            get {
                return ResourceManager.GetString("4189", resourceCulture);
            }
        }
    }
}
