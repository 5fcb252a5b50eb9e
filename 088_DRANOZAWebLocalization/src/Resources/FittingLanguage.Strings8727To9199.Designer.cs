namespace DRANOZA.Web.Localization.Resources {
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    public partial class FittingLanguage {

        public static string _8727 => ResourceManager.GetString("8727", resourceCulture);
        
        public static string _8728 => ResourceManager.GetString("8728", resourceCulture);
        
        public static string _873 => ResourceManager.GetString("873", resourceCulture);
        
        public static string _8730 => ResourceManager.GetString("8730", resourceCulture);
        
        public static string _8731 => ResourceManager.GetString("8731", resourceCulture);
        
        public static string _8732 => ResourceManager.GetString("8732", resourceCulture);
        
        public static string _8733 => ResourceManager.GetString("8733", resourceCulture);
        
        public static string _8736 => ResourceManager.GetString("8736", resourceCulture);
        
        public static string _8737 => ResourceManager.GetString("8737", resourceCulture);
        
        public static string _874 => ResourceManager.GetString("874", resourceCulture);
        
        public static string _8740 => ResourceManager.GetString("8740", resourceCulture);
        
        public static string _875 => ResourceManager.GetString("875", resourceCulture);
        
        public static string _876 => ResourceManager.GetString("876", resourceCulture);
        
        public static string _8775 => ResourceManager.GetString("8775", resourceCulture);
        
        public static string _8776 => ResourceManager.GetString("8776", resourceCulture);
        
        public static string _8777 => ResourceManager.GetString("8777", resourceCulture);
        
        public static string _8778 => ResourceManager.GetString("8778", resourceCulture);
        
        public static string _8779 => ResourceManager.GetString("8779", resourceCulture);
        
        public static string _8780 => ResourceManager.GetString("8780", resourceCulture);
        
        public static string _8781 => ResourceManager.GetString("8781", resourceCulture);
        
        public static string _8782 => ResourceManager.GetString("8782", resourceCulture);
        
        public static string _8783 => ResourceManager.GetString("8783", resourceCulture);
        
        public static string _8784 => ResourceManager.GetString("8784", resourceCulture);
        
        public static string _8785 => ResourceManager.GetString("8785", resourceCulture);
        
        public static string _8786 => ResourceManager.GetString("8786", resourceCulture);
        
        public static string _8787 => ResourceManager.GetString("8787", resourceCulture);
        
        public static string _8788 => ResourceManager.GetString("8788", resourceCulture);
        
        public static string _8789 => ResourceManager.GetString("8789", resourceCulture);
        
        public static string _879 => ResourceManager.GetString("879", resourceCulture);
        
        public static string _8790 => ResourceManager.GetString("8790", resourceCulture);
        
        public static string _8791 => ResourceManager.GetString("8791", resourceCulture);
        
        public static string _8792 => ResourceManager.GetString("8792", resourceCulture);
        
        public static string _8793 => ResourceManager.GetString("8793", resourceCulture);
        
        public static string _8794 => ResourceManager.GetString("8794", resourceCulture);
        
        public static string _8795 => ResourceManager.GetString("8795", resourceCulture);
        
        public static string _8796 => ResourceManager.GetString("8796", resourceCulture);
        
        public static string _8797 => ResourceManager.GetString("8797", resourceCulture);
        
        public static string _8798 => ResourceManager.GetString("8798", resourceCulture);
        
        public static string _8799 => ResourceManager.GetString("8799", resourceCulture);
        
        public static string _88 => ResourceManager.GetString("88", resourceCulture);
        
        public static string _880 => ResourceManager.GetString("880", resourceCulture);
        
        public static string _8800 => ResourceManager.GetString("8800", resourceCulture);
        
        public static string _8804 => ResourceManager.GetString("8804", resourceCulture);
        
        public static string _8805 => ResourceManager.GetString("8805", resourceCulture);
        
        public static string _8806 => ResourceManager.GetString("8806", resourceCulture);
        
        public static string _8807 => ResourceManager.GetString("8807", resourceCulture);
        
        public static string _8808 => ResourceManager.GetString("8808", resourceCulture);
        
        public static string _8809 => ResourceManager.GetString("8809", resourceCulture);
        
        public static string _881 => ResourceManager.GetString("881", resourceCulture);
        
        public static string _8810 => ResourceManager.GetString("8810", resourceCulture);
        
        public static string _8811 => ResourceManager.GetString("8811", resourceCulture);
        
        public static string _8812 => ResourceManager.GetString("8812", resourceCulture);
        
        public static string _8813 => ResourceManager.GetString("8813", resourceCulture);
        
        public static string _8814 => ResourceManager.GetString("8814", resourceCulture);
        
        public static string _8815 => ResourceManager.GetString("8815", resourceCulture);
        
        public static string _8816 => ResourceManager.GetString("8816", resourceCulture);
        
        public static string _8819 => ResourceManager.GetString("8819", resourceCulture);
        
        public static string _882 => ResourceManager.GetString("882", resourceCulture);
        
        public static string _8820 => ResourceManager.GetString("8820", resourceCulture);
        
        public static string _8823 => ResourceManager.GetString("8823", resourceCulture);
        
        public static string _8824 => ResourceManager.GetString("8824", resourceCulture);
        
        public static string _8825 => ResourceManager.GetString("8825", resourceCulture);
        
        public static string _8826 => ResourceManager.GetString("8826", resourceCulture);
        
        public static string _8834 => ResourceManager.GetString("8834", resourceCulture);
        
        public static string _8835 => ResourceManager.GetString("8835", resourceCulture);
        
        public static string _8836 => ResourceManager.GetString("8836", resourceCulture);
        
        public static string _8837 => ResourceManager.GetString("8837", resourceCulture);
        
        public static string _8838 => ResourceManager.GetString("8838", resourceCulture);
        
        public static string _8839 => ResourceManager.GetString("8839", resourceCulture);
        
        public static string _8840 => ResourceManager.GetString("8840", resourceCulture);
        
        public static string _8841 => ResourceManager.GetString("8841", resourceCulture);
        
        public static string _8842 => ResourceManager.GetString("8842", resourceCulture);
        
        public static string _8843 => ResourceManager.GetString("8843", resourceCulture);
        
        public static string _8844 => ResourceManager.GetString("8844", resourceCulture);
        
        public static string _8845 => ResourceManager.GetString("8845", resourceCulture);
        
        public static string _8846 => ResourceManager.GetString("8846", resourceCulture);
        
        public static string _8847 => ResourceManager.GetString("8847", resourceCulture);
        
        public static string _8848 => ResourceManager.GetString("8848", resourceCulture);
        
        public static string _8853 => ResourceManager.GetString("8853", resourceCulture);
        
        public static string _8857 => ResourceManager.GetString("8857", resourceCulture);
        
        public static string _8858 => ResourceManager.GetString("8858", resourceCulture);
        
        public static string _8859 => ResourceManager.GetString("8859", resourceCulture);
        
        public static string _8861 => ResourceManager.GetString("8861", resourceCulture);
        
        public static string _8862 => ResourceManager.GetString("8862", resourceCulture);
        
        public static string _8863 => ResourceManager.GetString("8863", resourceCulture);
        
        public static string _887 => ResourceManager.GetString("887", resourceCulture);
        
        public static string _8873 => ResourceManager.GetString("8873", resourceCulture);
        
        public static string _8874 => ResourceManager.GetString("8874", resourceCulture);
        
        public static string _8875 => ResourceManager.GetString("8875", resourceCulture);
        
        public static string _8876 => ResourceManager.GetString("8876", resourceCulture);
        
        public static string _8877 => ResourceManager.GetString("8877", resourceCulture);
        
        public static string _8878 => ResourceManager.GetString("8878", resourceCulture);
        
        public static string _8879 => ResourceManager.GetString("8879", resourceCulture);
        
        public static string _888 => ResourceManager.GetString("888", resourceCulture);
        
        public static string _8880 => ResourceManager.GetString("8880", resourceCulture);
        
        public static string _8881 => ResourceManager.GetString("8881", resourceCulture);
        
        public static string _8882 => ResourceManager.GetString("8882", resourceCulture);
        
        public static string _8884 => ResourceManager.GetString("8884", resourceCulture);
        
        public static string _8885 => ResourceManager.GetString("8885", resourceCulture);
        
        public static string _8886 => ResourceManager.GetString("8886", resourceCulture);
        
        public static string _8887 => ResourceManager.GetString("8887", resourceCulture);
        
        public static string _8888 => ResourceManager.GetString("8888", resourceCulture);
        
        public static string _8889 => ResourceManager.GetString("8889", resourceCulture);
        
        public static string _889 => ResourceManager.GetString("889", resourceCulture);
        
        public static string _8890 => ResourceManager.GetString("8890", resourceCulture);
        
        public static string _8892 => ResourceManager.GetString("8892", resourceCulture);
        
        public static string _8893 => ResourceManager.GetString("8893", resourceCulture);
        
        public static string _8894 => ResourceManager.GetString("8894", resourceCulture);
        
        public static string _8895 => ResourceManager.GetString("8895", resourceCulture);
        
        public static string _8896 => ResourceManager.GetString("8896", resourceCulture);
        
        public static string _8897 => ResourceManager.GetString("8897", resourceCulture);
        
        public static string _89 => ResourceManager.GetString("89", resourceCulture);
        
        public static string _890 => ResourceManager.GetString("890", resourceCulture);
        
        public static string _8902 => ResourceManager.GetString("8902", resourceCulture);
        
        public static string _8903 => ResourceManager.GetString("8903", resourceCulture);
        
        public static string _8904 => ResourceManager.GetString("8904", resourceCulture);
        
        public static string _8908 => ResourceManager.GetString("8908", resourceCulture);
        
        public static string _8909 => ResourceManager.GetString("8909", resourceCulture);
        
        public static string _8910 => ResourceManager.GetString("8910", resourceCulture);
        
        public static string _8911 => ResourceManager.GetString("8911", resourceCulture);
        
        public static string _8912 => ResourceManager.GetString("8912", resourceCulture);
        
        public static string _8913 => ResourceManager.GetString("8913", resourceCulture);
        
        public static string _8916 => ResourceManager.GetString("8916", resourceCulture);
        
        public static string _8918 => ResourceManager.GetString("8918", resourceCulture);
        
        public static string _8922 => ResourceManager.GetString("8922", resourceCulture);
        
        public static string _8923 => ResourceManager.GetString("8923", resourceCulture);
        
        public static string _8924 => ResourceManager.GetString("8924", resourceCulture);
        
        public static string _8925 => ResourceManager.GetString("8925", resourceCulture);
        
        public static string _8926 => ResourceManager.GetString("8926", resourceCulture);
        
        public static string _8927 => ResourceManager.GetString("8927", resourceCulture);
        
        public static string _8928 => ResourceManager.GetString("8928", resourceCulture);
        
        public static string _8929 => ResourceManager.GetString("8929", resourceCulture);
        
        public static string _8930 => ResourceManager.GetString("8930", resourceCulture);
        
        public static string _8931 => ResourceManager.GetString("8931", resourceCulture);
        
        public static string _8932 => ResourceManager.GetString("8932", resourceCulture);
        
        public static string _8941 => ResourceManager.GetString("8941", resourceCulture);
        
        public static string _8942 => ResourceManager.GetString("8942", resourceCulture);
        
        public static string _8943 => ResourceManager.GetString("8943", resourceCulture);
        
        public static string _8952 => ResourceManager.GetString("8952", resourceCulture);
        
        public static string _8958 => ResourceManager.GetString("8958", resourceCulture);
        
        public static string _896 => ResourceManager.GetString("896", resourceCulture);
        
        public static string _8965 => ResourceManager.GetString("8965", resourceCulture);
        
        public static string _8966 => ResourceManager.GetString("8966", resourceCulture);
        
        public static string _8967 => ResourceManager.GetString("8967", resourceCulture);
        
        public static string _8968 => ResourceManager.GetString("8968", resourceCulture);
        
        public static string _897 => ResourceManager.GetString("897", resourceCulture);
        
        public static string _8973 => ResourceManager.GetString("8973", resourceCulture);
        
        public static string _8974 => ResourceManager.GetString("8974", resourceCulture);
        
        public static string _8977 => ResourceManager.GetString("8977", resourceCulture);
        
        public static string _898 => ResourceManager.GetString("898", resourceCulture);
        
        public static string _8988 => ResourceManager.GetString("8988", resourceCulture);
        
        public static string _8994 => ResourceManager.GetString("8994", resourceCulture);
        
        public static string _8998 => ResourceManager.GetString("8998", resourceCulture);
        
        public static string _90 => ResourceManager.GetString("90", resourceCulture);
        
        public static string _900 => ResourceManager.GetString("900", resourceCulture);
        
        public static string _901 => ResourceManager.GetString("901", resourceCulture);
        
        public static string _9011 => ResourceManager.GetString("9011", resourceCulture);
        
        public static string _9012 => ResourceManager.GetString("9012", resourceCulture);
        
        public static string _9013 => ResourceManager.GetString("9013", resourceCulture);
        
        public static string _9014 => ResourceManager.GetString("9014", resourceCulture);
        
        public static string _9015 => ResourceManager.GetString("9015", resourceCulture);
        
        public static string _9016 => ResourceManager.GetString("9016", resourceCulture);
        
        public static string _9017 => ResourceManager.GetString("9017", resourceCulture);
        
        public static string _9018 => ResourceManager.GetString("9018", resourceCulture);
        
        public static string _9019 => ResourceManager.GetString("9019", resourceCulture);
        
        public static string _902 => ResourceManager.GetString("902", resourceCulture);
        
        public static string _9020 => ResourceManager.GetString("9020", resourceCulture);
        
        public static string _9021 => ResourceManager.GetString("9021", resourceCulture);
        
        public static string _9022 => ResourceManager.GetString("9022", resourceCulture);
        
        public static string _9023 => ResourceManager.GetString("9023", resourceCulture);
        
        public static string _9025 => ResourceManager.GetString("9025", resourceCulture);
        
        public static string _9026 => ResourceManager.GetString("9026", resourceCulture);
        
        public static string _9027 => ResourceManager.GetString("9027", resourceCulture);
        
        public static string _9031 => ResourceManager.GetString("9031", resourceCulture);
        
        public static string _9032 => ResourceManager.GetString("9032", resourceCulture);
        
        public static string _9033 => ResourceManager.GetString("9033", resourceCulture);
        
        public static string _9034 => ResourceManager.GetString("9034", resourceCulture);
        
        public static string _9035 => ResourceManager.GetString("9035", resourceCulture);
        
        public static string _9036 => ResourceManager.GetString("9036", resourceCulture);
        
        public static string _9037 => ResourceManager.GetString("9037", resourceCulture);
        
        public static string _9038 => ResourceManager.GetString("9038", resourceCulture);
        
        public static string _9039 => ResourceManager.GetString("9039", resourceCulture);
        
        public static string _904 => ResourceManager.GetString("904", resourceCulture);
        
        public static string _9040 => ResourceManager.GetString("9040", resourceCulture);
        
        public static string _9041 => ResourceManager.GetString("9041", resourceCulture);
        
        public static string _9042 => ResourceManager.GetString("9042", resourceCulture);
        
        public static string _9043 => ResourceManager.GetString("9043", resourceCulture);
        
        public static string _9048 => ResourceManager.GetString("9048", resourceCulture);
        
        public static string _905 => ResourceManager.GetString("905", resourceCulture);
        
        public static string _9051 => ResourceManager.GetString("9051", resourceCulture);
        
        public static string _9052 => ResourceManager.GetString("9052", resourceCulture);
        
        public static string _9053 => ResourceManager.GetString("9053", resourceCulture);
        
        public static string _9054 => ResourceManager.GetString("9054", resourceCulture);
        
        public static string _9055 => ResourceManager.GetString("9055", resourceCulture);
        
        public static string _9056 => ResourceManager.GetString("9056", resourceCulture);
        
        public static string _9057 => ResourceManager.GetString("9057", resourceCulture);
        
        public static string _9058 => ResourceManager.GetString("9058", resourceCulture);
        
        public static string _9059 => ResourceManager.GetString("9059", resourceCulture);
        
        public static string _906 => ResourceManager.GetString("906", resourceCulture);
        
        public static string _9060 => ResourceManager.GetString("9060", resourceCulture);
        
        public static string _9061 => ResourceManager.GetString("9061", resourceCulture);
        
        public static string _9062 => ResourceManager.GetString("9062", resourceCulture);
        
        public static string _9064 => ResourceManager.GetString("9064", resourceCulture);
        
        public static string _9065 => ResourceManager.GetString("9065", resourceCulture);
        
        public static string _9066 => ResourceManager.GetString("9066", resourceCulture);
        
        public static string _9067 => ResourceManager.GetString("9067", resourceCulture);
        
        public static string _9068 => ResourceManager.GetString("9068", resourceCulture);
        
        public static string _9069 => ResourceManager.GetString("9069", resourceCulture);
        
        public static string _9070 => ResourceManager.GetString("9070", resourceCulture);
        
        public static string _9071 => ResourceManager.GetString("9071", resourceCulture);
        
        public static string _9072 => ResourceManager.GetString("9072", resourceCulture);
        
        public static string _9073 => ResourceManager.GetString("9073", resourceCulture);
        
        public static string _9074 => ResourceManager.GetString("9074", resourceCulture);
        
        public static string _9075 => ResourceManager.GetString("9075", resourceCulture);
        
        public static string _9076 => ResourceManager.GetString("9076", resourceCulture);
        
        public static string _9077 => ResourceManager.GetString("9077", resourceCulture);
        
        public static string _9078 => ResourceManager.GetString("9078", resourceCulture);
        
        public static string _9079 => ResourceManager.GetString("9079", resourceCulture);
        
        public static string _9080 => ResourceManager.GetString("9080", resourceCulture);
        
        public static string _9081 => ResourceManager.GetString("9081", resourceCulture);
        
        public static string _9082 => ResourceManager.GetString("9082", resourceCulture);
        
        public static string _9083 => ResourceManager.GetString("9083", resourceCulture);
        
        public static string _9084 => ResourceManager.GetString("9084", resourceCulture);
        
        public static string _9085 => ResourceManager.GetString("9085", resourceCulture);
        
        public static string _9086 => ResourceManager.GetString("9086", resourceCulture);
        
        public static string _9087 => ResourceManager.GetString("9087", resourceCulture);
        
        public static string _9088 => ResourceManager.GetString("9088", resourceCulture);
        
        public static string _9089 => ResourceManager.GetString("9089", resourceCulture);
        
        public static string _909 => ResourceManager.GetString("909", resourceCulture);
        
        public static string _9090 => ResourceManager.GetString("9090", resourceCulture);
        
        public static string _9091 => ResourceManager.GetString("9091", resourceCulture);
        
        public static string _9092 => ResourceManager.GetString("9092", resourceCulture);
        
        public static string _9094 => ResourceManager.GetString("9094", resourceCulture);
        
        public static string _9095 => ResourceManager.GetString("9095", resourceCulture);
        
        public static string _9096 => ResourceManager.GetString("9096", resourceCulture);
        
        public static string _9097 => ResourceManager.GetString("9097", resourceCulture);
        
        public static string _9098 => ResourceManager.GetString("9098", resourceCulture);
        
        public static string _9099 => ResourceManager.GetString("9099", resourceCulture);
        
        public static string _91 => ResourceManager.GetString("91", resourceCulture);
        
        public static string _9100 => ResourceManager.GetString("9100", resourceCulture);
        
        public static string _9101 => ResourceManager.GetString("9101", resourceCulture);
        
        public static string _9102 => ResourceManager.GetString("9102", resourceCulture);
        
        public static string _9103 => ResourceManager.GetString("9103", resourceCulture);
        
        public static string _9104 => ResourceManager.GetString("9104", resourceCulture);
        
        public static string _9105 => ResourceManager.GetString("9105", resourceCulture);
        
        public static string _9106 => ResourceManager.GetString("9106", resourceCulture);
        
        public static string _9107 => ResourceManager.GetString("9107", resourceCulture);
        
        public static string _9109 => ResourceManager.GetString("9109", resourceCulture);
        
        public static string _9110 => ResourceManager.GetString("9110", resourceCulture);
        
        public static string _9112 => ResourceManager.GetString("9112", resourceCulture);
        
        public static string _9113 => ResourceManager.GetString("9113", resourceCulture);
        
        public static string _9114 => ResourceManager.GetString("9114", resourceCulture);
        
        public static string _9115 => ResourceManager.GetString("9115", resourceCulture);
        
        public static string _9116 => ResourceManager.GetString("9116", resourceCulture);
        
        public static string _9117 => ResourceManager.GetString("9117", resourceCulture);
        
        public static string _9118 => ResourceManager.GetString("9118", resourceCulture);
        
        public static string _9119 => ResourceManager.GetString("9119", resourceCulture);
        
        public static string _912 => ResourceManager.GetString("912", resourceCulture);
        
        public static string _9120 => ResourceManager.GetString("9120", resourceCulture);
        
        public static string _9121 => ResourceManager.GetString("9121", resourceCulture);
        
        public static string _9138 => ResourceManager.GetString("9138", resourceCulture);
        
        public static string _9139 => ResourceManager.GetString("9139", resourceCulture);
        
        public static string _914 => ResourceManager.GetString("914", resourceCulture);
        
        public static string _9140 => ResourceManager.GetString("9140", resourceCulture);
        
        public static string _9141 => ResourceManager.GetString("9141", resourceCulture);
        
        public static string _9142 => ResourceManager.GetString("9142", resourceCulture);
        
        public static string _9143 => ResourceManager.GetString("9143", resourceCulture);
        
        public static string _9144 => ResourceManager.GetString("9144", resourceCulture);
        
        public static string _9145 => ResourceManager.GetString("9145", resourceCulture);
        
        public static string _9146 => ResourceManager.GetString("9146", resourceCulture);
        
        public static string _9147 => ResourceManager.GetString("9147", resourceCulture);
        
        public static string _9148 => ResourceManager.GetString("9148", resourceCulture);
        
        public static string _9149 => ResourceManager.GetString("9149", resourceCulture);
        
        public static string _9150 => ResourceManager.GetString("9150", resourceCulture);
        
        public static string _9151 => ResourceManager.GetString("9151", resourceCulture);
        
        public static string _9152 => ResourceManager.GetString("9152", resourceCulture);
        
        public static string _9153 => ResourceManager.GetString("9153", resourceCulture);
        
        public static string _9154 => ResourceManager.GetString("9154", resourceCulture);
        
        public static string _9155 => ResourceManager.GetString("9155", resourceCulture);
        
        public static string _9156 => ResourceManager.GetString("9156", resourceCulture);
        
        public static string _9157 => ResourceManager.GetString("9157", resourceCulture);
        
        public static string _9158 => ResourceManager.GetString("9158", resourceCulture);
        
        public static string _9159 => ResourceManager.GetString("9159", resourceCulture);
        
        public static string _9160 => ResourceManager.GetString("9160", resourceCulture);
        
        public static string _9161 => ResourceManager.GetString("9161", resourceCulture);
        
        public static string _9162 => ResourceManager.GetString("9162", resourceCulture);
        
        public static string _9172 => ResourceManager.GetString("9172", resourceCulture);
        
        public static string _9173 => ResourceManager.GetString("9173", resourceCulture);
        
        public static string _9177 => ResourceManager.GetString("9177", resourceCulture);
        
        public static string _9178 => ResourceManager.GetString("9178", resourceCulture);
        
        public static string _918 => ResourceManager.GetString("918", resourceCulture);
        
        public static string _9188 => ResourceManager.GetString("9188", resourceCulture);
        
        public static string _919 => ResourceManager.GetString("919", resourceCulture);
        
        public static string _9190 => ResourceManager.GetString("9190", resourceCulture);
        
        public static string _9191 => ResourceManager.GetString("9191", resourceCulture);
        
        public static string _9192 => ResourceManager.GetString("9192", resourceCulture);
        
        public static string _9193 => ResourceManager.GetString("9193", resourceCulture);
        
        public static string _9194 => ResourceManager.GetString("9194", resourceCulture);
        
        public static string _9195 => ResourceManager.GetString("9195", resourceCulture);
        
        public static string _9199 => ResourceManager.GetString("9199", resourceCulture);
    }
}
