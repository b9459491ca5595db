/*
 * Drives a screen for analysing a recorded therapeutic test. Initialize receives an analysis
 * model, picks a presenter by the model's runtime type, and exposes the presenter's plot models,
 * statistics and video state as bindable properties. Commands route through the presenter and
 * therapistService: finishing asks the presenter for results and markers, commits them to the
 * service, stores the returned metadata on the model, and then navigates back or prints first.
 * Model, presenter and ConfigParametersPresenter are shared by most members, and many getters fall
 * back to defaults while presenter is null. With the three-argument constructor, presenter stays
 * null until Initialize has run.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using OxyPlot;
using OxyPlot.Annotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// Implements IViewModel's navigation hooks and Key explicitly, forwarding each to the
    /// BaseViewModel members of the same name.
    /// </summary>
    public class AnalyzeTestsViewModel : BaseViewModel, IViewModel
    {

        #region Fields

        private bool _isSelectVideoButtonVisible = false;
        private string _title = "";
        /// <summary>
        /// Stays null until the setter is used; the property getter then hands out a fresh empty
        /// list instead of this field.
        /// </summary>
        private List<StatisticTypeValue> _currentStatisticTypesValues;
        /// <summary>
        /// Time of the chart cursor; the property setter broadcasts every new value through the
        /// messenger.
        /// </summary>
        private DateTime _chartMousePosition;
        /// <summary>
        /// Built from the current therapeutic task and this view model's Key; DeviceName reads its
        /// hardware type.
        /// </summary>
        private TherapeuticTaskFactory _configParametersPresenter;
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        /// <summary>
        /// Chosen in Initialize from the model's runtime type (multitest, steptest or video
        /// report). Until then it is null, which is why plot-related getters check it before use.
        /// </summary>
        private IAnalyzePresenter presenter;
        private bool _isBusy;
        private BaseAnalyzeModel _model;
        /// <summary>
        /// Backs AreThereAnyAnnotations; Initialize and ClearAllMarkersCommand set it to false.
        /// </summary>
        private bool _areThereAnyAnnotations;

        #endregion

        #region CTOR
        /// <summary>
        /// Builds a fully populated instance from inline data without navigation or therapist
        /// services. InitializeCommands and RegisterMe are not called here, so every command
        /// property stays null and therapistService is null.
        /// </summary>
        public AnalyzeTestsViewModel()
        {
            // Only the dialog service is resolved, because the presenter below needs it for
            // localized axis labels.
            dialogService = InstanceFactory.GetInstance<IDialogService>();

            // Wraps a blank workout template, a device of HardwareType.kMultitest and an empty
            // Guid in a task, passing the numeric arguments through unchanged, so DeviceName has
            // something to read.
            ConfigParametersPresenter = 
                new TherapeuticTaskFactory(
                    new TherapeuticTask(
                        new WorkoutSegment(new WorkoutTemplate(),
                        new WebServicesClient.Server.Device(HardwareType.kMultitest), Guid.Empty), 128, 0, -1, -1, null), Key);

            

            // XML whose Resource elements each hold a compressed text payload; the loop below
            // unzips each one into an XElement.
            String ziped_zeroCh = @"<Resources>
        <Resource Id=""e5a3cba7-47ef-4dc5-91d6-3a733e27f02c"">H4sIANO9rlgA/41dya5lN3LcG/A/CPqANodMDkC3N1557x9o2IahlQ23YKD/3hH3MXm1YZBQVb0SFDrncMqMHPnnv/3+199/+9vvv/37L//y19//87/++3///q//8Zdfp6dff/m3v//Pf/7l12y//vM//sMvv/z5t19+/8uvrbZSzfDnKNnHKOPXX/7vL7+OPxX8D/90ANq0XPICVgEEtPG/355Ys3uu8/7EasObP7zaam6z9gU0BRw95fjGJoDuBR/wAOy5e7U70JONZO0BWDt+xzcOAezZUv959fxTOgNbMvPeH4C1e2r9/urWk2P/3AfTk+WcX4AVEznzfQkxOaXWB+BIo/SUHoCWsd4vwG5Ym3rf4RPLYq18gF1t3GlpzjXqpqZndkuxH128eqbUvY/8ALTUytoU9U9TALE0qZYFPA9m5oy1ST9PLH/qAmgJ59AegL1aW0tY1KtLAmyUBcwCWCfOl3+AWY269JpzjcH4GVhTy+0JaM1Trvd5rL1gfsYdaMkTzsNa6/NxnRB7rS0ZPtU3Upqlme5ASLNu+UeG56bejenGuf75yDLF8ZreZ/X285V1qMVpmJ9Z2wuytmn2s9WsqhFRpJXcHpA4DRC9P3vIsji1k0ItzxHfqZBtNhv2gByptLmWqLr6zoHP9LQOrqmNNNoYeYmhWtUazVRwfPoLsjqO+frOoiTRbBC/eb09nVezppRKKmU9M5/HDmT15LW+IDlHyePtR2lUwRtG6l+keGa27DPWXSNxinr5OUelq7GX1HuxdY6a+s4CVhBrBORx3YGEQgs6VOx8iisWEtovBKyf9yeQhvevvXRBdreR+8OIrHjCzx+kYIJAWqY8fph5yq+c6gMS+6OBc8Qaie/EjofGmjH2I9MCshtYVAv5KWap4ZF5jT3Ps24Dkmq1jRckvhKK8AfZ1bp3PHUupYURHc87kHggiP0LEsTeuz/skIG393XeoTvEzA9L2CUtpI0YEZhmCspV5V6a2EmexwuygoEsi8bkXpq9lCD30DLnEeUEdTSWtDET85lJFrCfX5A9g/etZxaFzDQZvLwgQTfn4pEY+1HOAzkwUeWu3yvMTZh+qYWOU0iQqlos9JGYT0wmdonFKT6vZsY/rfp4QVrreWlYnLjzrgOTnKUtzpBNnM1sBQrB26Jg4pEgdcXLC7DTEvJljYhXg9TVkcIaUcBK8RXEU0yQg02OoEriXGSYqLAx6gMQxojPRdPUbms09JeRITcG6FxuOYBiHntt3ZbMrurVHbAZZE4BwSd636aVmHCItz6X+SeMDAA7LCsPi0mMGsJtpqUoNRDa3JcTRr4abBcS62oI1ZJSg8y4fyNFKlXlA7B/ft+BkBe91Rj1Wa6UjJMNcvQAxLqUep/HgnePXq7WMYDms1i+bopSOqz9l8FA+KVNYCQQPDxMVLmEtY8WIkXY25DMBrlX2gMQ2sbTw6tBCEpv5T6PdLjZokMaiNHM1u/TQ2mG8dyBkGaewvJSr26Qt74EgJJmpYH7F7sL0gLpaN2v/h8A6/DYZhoIW9cXCWvq1RhKhmy+eQ8rvautrcFkYcIC2TNWe814VjMJXgNmlV6QFfrVa1AG8XZa+mk9s6oR0d6EedSvLgEg8YfN+YKEDunNg1idKRh4HR0y9U7ByGxSGOUXJNRDDfNIUW+K6TSWKwizdJ5PiA2HNdFfkG22sczi2sRRqzSht/NAcZEKSllDXMJEEDNPf2dd6kQjQVosrzWSbgbYWw226X67mHlwB7pZHt6ONXez9IKsjfQ79rx4u9MRZeXq4KnYSVRqL88Em4Zcqi/INqmuYkTi7WB3wxYPxMyLdQctqbPPMCLPRnntbVgPhSoiAZUsGerKXpC0ddsMJ4fYyaNBrfXt4BF7af4wqLuDp85qJQI6RVF6zhAIz0aeZR0M7Qw7dptH5+/k4cD40wsSzLoud51yEuO0wc4fdbvWzvNpsM5Szvt0iBHRVmhLcWkkuWuNXaeMBWOMqoUMUTrOoJBGi/PexOmgr66GO+SCxM/ylZ9iPmnTjBiRRGI2UzggMaKzRjBzmttLKpqQSwZZxxjqA9JzgSmykec9j5c7hv6EbFDaeTsPxNuxPlBK4y4VDb/G3p/6mZA21fMDsiecN6sPu46h6BqMRT+z2zR/0HE2EgzF0AhJyBDQ7ezW6guyw8gJbq6Ylc3UG8jiD9LUeWeaQgkZopHdQH+XTE5i7E6n4gy3t0bizG2nprJ0HAOyoMlgque95PTCjcWTZXDAM2TDH+TnWTJ47i21XO7yE5R/5hyuNY20klsEW5RcAg3wvplVV0ioGHD6HeIT81kZvs9PSDDqsfiSKSPTja7CpTukSxX8K8/IMrggsecx+4EUe8np+F4hPhMRYCAx87ZCKPrtzkBTfXAne0uwsCNkKqLuJPOpzwgGKm7j0IRga/UBCU084+2QDGct43Q3leWiviAZ5ooQSlY7ZKSOYxzZPGKSBmMtZT4AGWrZZvZZ0DkdcqMF8MxSfYKB1dhH8omwc+OJyrkAk7BlX4xOA+ukd3oBzzujpfExDJcD5HzQWk5jtBHOrvO+aNjmeLk9AJl6M/r91SXBcFzMRzlAWoEksP7wjaUbFHW6A2vq2Vb8TZ3vDzP+epIVsE1o3nYHQrIxQHz1YTXjYeh372KDXGv7xCogxBrk393P1pyiKsKo4mA3RlH7uDuIG4OoZd6dr+0TQ80vT+S5TnfvIk0LC0mhgQxh1rsTu/XOeOfDE6FFcrZYQnEURp15+MPKDKiGGtasAs4EA3XcIxuw90mXx/24Qpoxyrpkz1niQhlDRJbyAKx9hkhRFlrHaXXb6aVnSdEhJ3wuMwGK5iybOwy5bEstFOU4YkJWm19Xw3nOmTWGOeovSPzqa4okZer025i/IOvHBVqCYIgR0VCwtuPVYj4Z67MVj5DOUpwdy7nfc7IqUzhxJnYU+nx8Ouyukr+msXimJ3os593Yh332SXh6QTKj+eu+EG9vFOgr/n9BUqzn/ILs7iGCpUuk9zTc5zaiz8QFLCy3XDdSPZNx1pIfkNRRdbw8kyHUSCavKkDQmeabI8NOGT6dubHbSFEGbwdpw3F/MKL77DT4t9l13iGDXkBbZuwFif0x/WFE5L95u5QlMifsUN8ZdmfKMT7ErT8hOwhrcDe160aBBvyDI+68kwfY22ztnrFYmSPhObioiZ08oH+9vSGNGQv17owalXt+zECe9yc2MgYVZpdGQs8EX68q6wRImDQvDq4BFlfn3GskRgTRDeL1cOJAPbDln3ZI49itPuzPhuM2bb4gcd7NH1zKgx8ZkeIL8pOq8pDTCuTM4UAoU+1kEHeGOV+QVLFtM4GzhqXxVWfd2ZrixNEJGJJButfGZIBzuRouyIZNEt+ZxNtnYjLP2ktFkV5M0Cel5wXZmc8z4jvF23OaffoT0gqTR8Jldz5xWHRSDL+vEUgvaOoKMhaV6cW0kdl7fUFC1nnZp0N8J2Qd7H6/S5tZYXxHWccF2Zga73cOBrVZyhhPyOowJObdbQVDedIsC/eaGLuDWUXurangMhShW9gSptw3E4oj2coD0kjITu8rMGTKnzAbyFpaoRkTZS0UXr2GY1M6YCe452i+pY1CQhOHE/KCZNRhMUCcdzF20gtbocOs3OkMjKS2i7LOiovJFC3ovDyZM2GaVt6vBsLMDGKjZCfUpfdw44h4LUOrsCRWbEA88eMp4NFYwOOoAeyg/DWM3KPOYHBv2lg7Q7jDjLEgeucfgJ3aut2/kZEGb5FOetwVAFrJo/gDsHvxvTICyGz0FNnLasIZT67uD8DRYIlGJquYcKOTdDs0FBDsyHfu13E/GgtM+9eXcpQCljyDa2/vjAJCP+5sEAkc9A37HdjIyuoL0BwHLLyuR8HP1AHmfsUTj1YQzL9c8q5ykkBz6IerT4plNoNJWgsodvjAltjZKmqth0Erh76TwIG/tgfg5GEIu0INBpRt5PIw6kn9We9PzInqcylatYQQeowG1wcgCGN9AWbozpn69czkbJ7bPoXnc51zA1Pfsucs9nJJuZTtVlTAaqWNtrSC+MZCZ/OitBLIPMS5hJQG4qctF4dQmgA2ULUWNebnbZapQCIHUQMd87M2RZbvhjjLfQUNNRI8rYQXSIUCgazWR7976owKCZM+gk8KJHgaKG15QVaGi5duEL5pGs50B/TgfmJE9HfnWV6QzO5b6kEllAIJMzf0rEYO1mSGLBApCkBWkAbfKUniXMAgz7sOWMk2CHMwuvBFCA8DkMxDb5ujqmfisCW/W9mGc+50AYatdx57gWaGHXWvyARyZHDfFvb4eZagykD6y3xB4iCNSHcRPiggJ+Rh1G6qvVRYIDEiiUUEHD8MmXm/YY+LWSqgL2NFRfUzK/hL/X6nQuIzw0NblCIo9JJa2p6Q856HTmMazV5NMfMQdW1b7sKUILIx/TV23ZmxFi9le9UuyPqprH5BMqxnO/H1rAVLI9OLuhiNBBP1eveNUwfSUbmTqMUOYW+CsmTdBYlB7QpCRc1K78x48UCepTe258zbnyliDUAaM9HuKYhAktuHz0RUOhr7cIxYI2W5G2sB5o4HaSS4c+hiiWTpPZTsuH8n89BIYV+QLJ4MP7aLHcJi2Fy/Sf5nuVQhvsDc93yeZ75CIW0TUXmrrDK5LRe/r3stNukDC+T5xFU2S0rf+IVAssp0tnrf87X+ZI7dNRcEzdinQ1W0f5wMuUb9lqKUzDvNkfh6QbZRctqpkuI7SRVb6E11NpkFOGp0CFB2JXPRxuj+gGwJNlGwSo20PrfnU8k60mnohHus1mpPhSHguwxhgUMrOb8gYW70SE4WRSifMuBevjHls/yEIsZxj/iv3J+MNYTRURUTqJOM+ht5Fydu4qeHTNZIMOo+t3/4PPaPF27X6CupSK8QtkgN5Hl/0kuRLXw4EkmrOS9mdUGyTmq5zUwxFpoTY+ftqR1ifHV4hiTzN/aFs5bufN4+PeTG5t5nWWfsDLcjMorXGTfSXLaMKiE0Vsn3KKfSSOOqL8aSRTzd7LPrLSrqxWfap5iqL4NcPNEze+vYAxBznls4fs/yw5zZCdE/QgFbLjnquDTQaGiuGIda8MYUCg9v1/mcg/XBwG/hcjqrIetmo9QXYMe72zXvDI/LDNVd0xsBhOjo4wXI9JowStQ3TmaThfaVQAis3q75ewAOloBeS+8pKemLjKzF8xKyvVeLIhoNZE+kNT0i441pR1BUixNrIPfPMtVFJheT6Sd0fgDP8+ilspVcvj+RTqQoXNLAnrEyD0/8dA/q7QHI3JuZ79PDlmKxMhJoCaI0PzzRWBBtL8A/1EOLmJyBhkJA1ocnspFIioCg0AwOKjTr7kIhgIxVp3lN4AWwNg8HutzhbCSSI6QvhL2zkUjdDQfOkgJWxx8C5Woewde+cXIFZAzrmyeugKyCiQwWNepPYkgkgimR8pMXco8GOKna9HssiaEAFoFcgeDnma2Cli48bwrsCdsRXaVdG2nanNG4U7yaLM1X1k4W+T1AfqqF11kQebFAQneVVYKrkbBIx/YSqs3b6IaoYbsqe+PT6Tfy1E2UutmnW0+NbleKd37K98IDdUGOwn/7QYpecEbPPA7PC5IOixLNhxRhAbLXXbAqimCNfeCG13thLZDG/HJ7QfZqIX+rUt8N+xObbjPpsyxqnHoPf7eiqCxkoBkTSPF2FkmHd+OChLWVo/BbZISwyU7Jo+08JLGaI3nPYW8kNaLBRPRZXpAQCrstgkSCm4/2zfxTyMp+wvkFyYBMr3dkT4zrz/3288xDBcFujtoQkQH2ybeE5N7dLM/7s+fEfZdfkHX67haovMM9M884YhKiVoHt/7DukU0on4mj2XuaL0j2mrad8XnWl53tb9J3NRUShGeMB89Or5/g3r30mh0qPxVg4dkRM2/0PL54XbsxI7pvWSeQDjulRxa+8oN0p2Kvu7GL2Mk+Suoh6yTyU0MYmkt0swQSR3NGTrBc948XpO9qFjH2nllZVmLsZ7nEphk12nZckAMaYbzM5ydlPvzyyqvVB4WD7R0i3j5GAj/deZxi5nGCfXfIVB69/mks7Q/xGJBTmtvbS3j+zkE6GcX5Khec3fS7l7m5zfl0DBipTFD6QSpvO+ylunu9XpBUnd/WP+f9iT03cUJ2lPq8moO+9vFFnncICwCGt/LyTNaeuD0gIcFm5MwU0YOayMlD/4JkMP0baRCzhI9suyGhRjK5f+63n7UhmBobPeRAih3CLuW970iteqYbe7a9IKG3Imql394+jTf3zIs1+hSwpR0nVsie2GriAdnZe7Nu3SFOHI3R4U/Izl41OwZ5lgwQS9Sbu9GY2EuDf416dtG8DEiowlzLA3Im3nqxM6fFak4Ixe2XF2072E0Hv5b7UyIn+5nnumO65z0/P16NL7c5y8+Z2mhRvSazpmZmeeNyTmflDIBCIMOwF2QbJfpmKlf/LIk5KXVZ2ud5n4WtqpeFoOjKLI1e4rSA4hsrNGYY+SoZZ7K/m+cXYOdlI2k5IsSU8zKUuIlF5ezwzoKSRiRZi3kErSiRlKDyF6fnxBstHoCYxSi+1EDwqTHvmc6zJRolETgQ08OUhBk5d2p6oHmT3YvBmQwAS9Tj1WIe+6dOMT8AeytldyoWR3ak2W131VDAT4TsnhI9B6VvfgBiDiHYrh0rjBUM5OT3CQeD8QiXCKAnHGsPgq+BMG6+IZ3jNwI4BovP7kB6acv2RB5FJIMgLMnoD0CoMdt58gJYMgstHgZTjK3R6gOwk15eO8N6+vSU7/l2Cp0XM8AEuYoU570MYHjXKgsHbSgQzSEfjzucvbEgVFrES8U8Mlsv4ioSyE5SbVnwWfi3gDRQ5QhQaSQsn7iDRbVqBJ9lMeK8Z5cByaSLvDmLWJ5G6zTunxFxBuerR/hOTMQ4gIRkmctzc0F2Z11ccBbxdog1L9/bbxTyk1i4vQJHTcJLjFouZfMgMUvQyR5sQFnGRFLv3DNDnOen+ddTez5rOOTtm9cn+C91Lfv937N3gOx85K77Pp+izKyUEV4Bjaxj5jIf3p4/zTD6A7Kkb/uyKqp6gYQts72VQjsz56Hwlq8HZKW5veItKifcSVV7TvfOFayBgsyObD3hk/Bs0BhRW3pBWh+7kkWdDiZlW9gTquUpFP7nnol7c9SPvy7lub3+Yoc4u0dEDrOoNHS27Mj5ixRvJ/3v9Qk5QKEip0Keo54p6ccLkm6Jhxx7IEcecY2funeIzSBoBKSrrQ8kXVz17j8AcuRUv7a+mCXWoYZ/S3lZgLTvnWAXJNnryHdkYc/RVO4+HiCtVC977Of5ZMe1GffkAHkeO/gUFFfbeafn+WT/Q6rE+7qXzKStOEdqf5bCbgM+X5C10hz4QQpr6XObKJPsf5Aitw00m3Vzs74gaczmnS8nZr62T+/PHxYkbvbjlQAM6c/wH5xlSIGdOD28a1kQxeKVjRDXfCoewrsYoLTTw7ozUzA/RGZYCJy+7UklsqXaon5ONSp3Bqu71R0fUM9sc+z75SSyJx8t7pcRLfedzWst1c3rxA6BLpzhK1WZn5+7pnzfDaWRbNji9yo23gYz8+7JoMwd9jVp/s1lFTM/2XLKd/aB2HUw/hmZCuRZgtEhVP+QSauQlX1Ud3PU8xrx6jT8ZTP/s2TgBV50fcQOEc/MOB37BiJRieBsgZLmQ6Ny5/UNsDT3bWznNaqFpehz21wK2dkQeckQEeF0auwU/RYvSEs5yuWFZ9HZ8B/05nrbsdO5t2tFlGFIByREQzSEOO/3yhh0xKrVUefllGPse3/FTDqZfI3SX7E1vLFDTboDG/vojPCnilG3T9OwazExgIzl786156OLzdtytDLUQLayaZHYJTZFh33Zd3dd8Y0MAIb2VWq6Dnbi6uERE68ekKwlKnQVcEJa+X6ieDUkGzjkwzdOsOJIwFLTwzYhsBp/NoVS5UxVaqEi1ZkxXgg5Rr4DMx+Z47rz82BAN0iMrvd5syfsHDGPcjAls3N4HNfz4eKFSnN6dIQ5nxljBUH061WSgs69nJaQ0kAY017CdSaWsPbBhgLX42rsf1lmSAqxMvbJSo7dI0YNU3bfx6xMRLasYAOA67k2/DO9jAcgbxKfd5HC4oV9M6w6M2AX3sLxqoEwD1vkQSpg/ySf9qvsYeiMvX0XUCwhixfyFnsCyDSFYHVKNH9i5dGaQOkZBmwtelzLMwNy7uFiEFFlAO3TzP0BCA0XrXClaeIpwSTsD0aMfxqVz6dn9txbGNkiVdGdlzHs0iiRy+/0LNW4s+KCZJ5R1N6oM0YrG+vTXpC109oM0i3GznrqfemmSDdhdzHegfLznSpty/1zeVaksIi0V6b+pzQihUUiaeuEGlOFwkB+MuvvN6XQeGQLuv6AdAZsykaK1XRGGvJGivl0pk7VnSwo1ggCzkbdyVhnce2fKomy3ZliPiHifDfnFkm3+MzMOv4Sp0MhoQUifHFBYnvWb5tqMUsMqo/+hGSnmryNGDH20akpd3NKse4z9e0aV5d5s/sx0wTSCxKKoL24SHHY6AjZ94ad55M357ZoXyodii1NhoPSXdaxbbxFCFDukJZ5rUmkUItSBGaOJ497w1S6HouZv7N0QVIL1/SCHCkHcdVIWtm7/bOSn7zDqbSQYEqGsK1zjQo0GWZhQwp+wQuyfr40pKJCNnYWfghbfRwH81tKfuYBpAx133woqp2AHLnGbTaqFS50O3nAaC9IVkam7UgWI2oDevt7isVqMss80qGKSOh0FpLnuDurKAcYBG3KcSOIRjJfbZ9ied7Z2be/ONHb4N3E/QX5YUvfpuNiJ0/7bNEHyTB5PfH3mWdkh33ju1WM2p89mX8TeVWguCfeUBw3sooUQP/Q+PF11CkkdFw40VViH5Ck8tF+TrkJ2WRhFGsvSF5TPJ+eCfnl+cHt2itZ5djuYYUEq/TI4VJSsbNANYI8Ggle18JBq9Lxgfy5RyWkjdghvHk97nqS56izPGzXx4qUSvq6J0yU1YhOFOYBCRN8RPKlRLZExb3aEoiiGu+fJq45rpoSW771AiUbKZVnFtLph4uW4yrGQjFT8vYpnCUidnsp0TFTApk6bbvVqxj1oIfL72Z4H+yNupMLxWAmuyLdr8MiNYc46tekOGdav4+HFLaR6OMOFSiBltvYWV/neYRssd520wYBzBCE+d4dFUD2o93JhXHC/vxPf/v9r7//9rfff/v3f/5/Zn9U+26SAAA=</Resource>
        <Resource Id=""18eeb7da-8f04-435f-91a7-991183dfc22f"">H4sIANO9rlgA/41dya4gN3K8G/A/CPqAMZdMLsBoLj757h8YjAeGTjYswcD8vSOqmSz5UEGqu/VaQIjFJZl7Jv/82+9//f3X337/9W8//etff//7f/7X//zj3/7jl5+np59/+vd//Pfff/k5+89/+ed/+umnP//60++//NxqK9UM/x4l+xhl/PzT//7y8/iT4X/4lw+gTcslL6ALIKCtpgVs38Ca3XOdCzgE0IY3z2eg1dxm7TfA0VP+Mcf5pySA7gUTuAD23L3aGejJRrJ2Aawdf2KOWQB7ttQvPt2Smfd+AazdU7sB9uSgn/OG92Q55xtgxUbOfKYebE6p9QI40ig9XdDjsIzzTuerMLrhbOoClm/gxLFYKw+wqxGnpTnXqtufugB2S0GPLohiptS9j3wBtNTKIooqPo211J5qWcBvopg542zSjxGL4BQTZIt7aBfAXq2tIyxqjiUBNsoCTgGsE/fL12LE9pRec64X21NTy+0KaM1TjiOsAtgL9mecgZY84T4selTAOlpbPDwXcQ0n2Vma6QIJftYt/+DiJUlk7bjZP6ZZi7iJ0/us3n7M04q4YbNhh2ZtN8japtkPYrOmdolMreR2gcR9APP1QIo7QbaW54+1m6t59jabDbtAjlTaXGdkVbCXOTBNTyWQasw2Rp5758XaZyq4QP0GWR0Xfc1TUshsYMD5x9erUDJqSqmkUn6MWds3LQFZPXmtN0juUVo8wb65R4XmMFJ/kZ8rAtKyz3XuByRuUS/z4usl9V5sjSlOE0joBXFGQIr9LBBpoRCVob5eE+RfsFghyoE0fH/R0gHZ3UZeEmN+U3JNVjzh5w9kV/M0y+TIP5D+zZDrw79yqhdI0EeD1vEDKQQRkNj5ajOQYp7eDXrUmmdVu9QwZI61T3XujYK1jRskZglRGLfj8xZX0HuzucRWnYqWOgaEan+DhGrvSwpbVvs58PVeNg8R+zksgUpafF0he02hdGFM8fUJSvIluQ7ICh1k2TQm7/vspYR6r6RMzQniaCxuY/1bygAJdQH0fIPsGZqfxzy/zwg3w2gE3SChcM6lSeI0xYrywEYtPQRn9M2TYXDC+Est6PObkjOMTq/Fgn9+qnRADuiISxMADxFj4lerPm6Q1npeEjYrDgZdcpa2dIYs9OiarUAgeFiKYjuh1hUvN8BOW8iXPSKWA6WujhT2iDhz6HRgX6Gjik13qJMjVCV14jBSYWXUCyDMEZ+LNMQ9z42m/jIzqhoR6lxuOYDiDHtt3Vq7AAI2x8WI0Cd6r2G4fLMNWKipz2UACsMFwA7bysNmEtsD5jZTCEoJhDT35YbRwF7BsY4GYC0pNfCM8xzJUikqL0bsz5/ziOAXvdVY9TdHLxk3G8rRBRDnUmo7nkzBt0cv/QJoPovlk8UNYIe9X8/0WMD8UigwGgg9PIxUpWLCBhgtWIqpOZqB7y0mZWpEShtPwQC+uRkOEAtf3hVXn6bLzdq4AGI1c/m9lPAu5GZYzxkIbuYpxRwF4TbwW68BFGTWoPuXJbmV2lDAHa178HBxFcAoPMhMA2Hr+lLClJyhtpLBm8N78M1y6WBtba0mD7Xu0TOOu4SeLGgXig1Uq3SDrBCwXs+W1GPqpzVmVXYHDU7YR1sL+v56pSFjcwbym4qgps/R29aTv3ceih09MvVoa1eqNunGKq/0qQO4x/y+P+TTaSxfEPQ6MWapDnOi3yDbbCPsYuG/rZU29PYeCHcrkDbq5peuvk6XZ13yRCOhtVheZ1TVVYfB1WCctrOlD6Vy0s8SY4qdx5m7WbpB1kb9O5Df4gcnNDHRm6+3RKmWLlYEdRqMqd4g26S8iq8Lmod6N2xuG0HsPPSSOvsMChGn2duwHhQi7zvUZMgru0HS2G2bkr+5DWx3yLXl0AVS7Pz8oUJdfH1WKxHTqcJLXLlD0Hh6jPnNk2FpZxiy++vfY/JyYP3pBgnVutaLG2cwjHGPt2/tm5IN5lnKQZ9VfZ3GQluSSyOpvNagOuVbM4apWq8X84RAGi3uu1KS6Kyr4Q85IPGzBP9U98ho1IzZLpDYzbQ9kBrptLe3f+mbkg28jmHUC6TnAltkI78lAj7uWPoVskFo532LxddxPhBKI8b8vnGG32PTp+JLMCWH1aWqaWRPuG+2b4dYEaPR1TeFiFuMyz7t1YLEmCPBUgyJkCXSstvyVR6QHVbOUs6r0kNspt6gLMaY4h4xU6HUeoPsBv334r47vYpz+b0PSNy58GpKSnYsyNLLbb5vsdMNN2xHHMSYGbxh809lP3nuLbVczrQEnX/mHL41jbSSW72Q71ADvP9Bs/qmeYeIgU7fzrcYFA9NIF8hoVGP0Je6oBA3+gpDdgyJtDwj0eCABM1j98/arzs93xHjU9aEO3be8rY7vu+7OyNN9cLr7i3BxA5Oq/y0UOZTnxFpUhLBIQmhrdULJCTxjK8XkQEDJPn88lEfkIxzLb6URXS1+kgd19jChhW7NBhtKfMGyWjLsrRzUvOkU26sCLgytX1CCauLlJRO6ROmboyofL+wClv2pdRpYJ30UC+/wfdiWhqPbXh0grScxmjnpBUAodLNxZA0kAk4YY0LAm4lwXZcyo8csYAZWL+YY+kGWZ3OwJp6thkuNLHhVI7DmywXw1SHFlkRCgjmxiDxAn5zl2a8D/3svWtgbS0urQSCs4EF9gsgudUKpSp51hhJ7aFrCtHTGEgtMz79LUvbE0fNMeI3m25PGDWNM5BR1O3NkECGMWs9n0zvjHnOMxCCJGeLI/zmUm3Umcfi5fK6DkiHugxaCZwJNuoITiHocTKAOYL3KGAvjLQu/vi9GMhjsMhSLoC1z2ApWXnjOq6r28r0ymrdHZzC57IVsrK5O6y5bEsyFGVVMC+rzfA3KO8ms8ewS/0Gid99bZLKoiIMlrzfIOvjB11IZcd3Wgu29HpTJMwERHCDGpqLGNOYb/pmFigkd77tLIBvbtBhfJUQEdKD0j3RbXnh6YGR9qQ93SCZ2Rx6qLob0OoLmccNkow9b7tTIbt7MGGprfeehvvccXhxmlBDW64XEfvOMGrkLVaVg9AppeqwGyQ01kgql97NznTfPLclLXaJObLbUlH2XIfahutebpCdVr+Fffz99UFXoIUtmwR9jgT6mBEhUVEXKsE5/MoamRMoNLwIKkdmPKpbv0J2qKxLe4Md/71Lo0AGbm+csmkG9LfZwg9axLkzU8Lz0karir8OSGBvd0hj3sK2j8WKKml+XNw4EDIW9dpeCgk5Exp7FXnmRMKsKduzK+YJPa7OeeFXHmDdUL121s/3fYfyAZLvO9dM0Hzj2q1ejNlw3abNGyTuu/m4WBEnOW986qM/CSub035zRSBn3l4E5UEZUN0Z67xBUsS+NK+Q1P5insqWHfQE7oiTkrBjMsq5/A0HZAORvPP83qWZmNKTtkT4phBs0JPYc4PszOoZZwqZOc0+/QpphSkkoV18rx2HThXDA/l946D2QlFtO79SjEle1997pJDgdR52idI/J3gdLP8L7+asML+jvOOAbEyQ32OKeRpofowrZHWYEvPMwWAqTxpmgRRrd2hWkYEr+RIEoVtYEzJfdUJwJFvZQBoJ3uk9sviVfJ8NylqyzcHEPaL5aG/kVqwIuudovr1xYj/BPqe92dwKydDD0gCLktqT6oWt+KG0uRgdSW0lyEk7jikVLfR56Y2bM2GjVv7vAQlbM3QblfIOiek9fDlC72eIFcbEihH074U/7gLejpPfDsAOrX/tulACGOSbNhZxCAefMSZEL/0FsFNgh5dNfJoRB1+8WCRYAWglj+JrxM87AWD34v1YdsVKlceKODmmnnyPWv2Y+vbk4sMYPfpyYBLQUxpZ7hIIBcnt6DI01pr2cKjIET1D3Q5zXQIhIiMrRDAMAAcdxDFHcdaNilm9AZrjguUzUbTOHLBjsjEswFzyLneSQHOIiHEB7IPJWmfgAElE1ooGGgTzuFgMlLdS2wVw8jKMo8sQQMjQXC6oZ1KE1vOIOVGC9nScI5geo8LHNHAW+Qyv43yvc4b4nCncmp9yFkDz3EqwPfHp3KCsl0inF6suKZeytAENrFbaOEZzAKTHOR1LkMGhEm7hYlIaiJ8WFZ9CbgLZoK4tf10WvgvLFCGRjXhAOrZo0UURGd5ADkiRWS+Q0NbK9gWJpHogq/XRt234zYIok7Dv60YInRZqYspQbMsNsjJyXAMp5tmesoPFXEQshFcMHH2WGyQT/ca2ZcQZQVWcIWo1crA+s56tCSAr9AbfSDUmNLCoCdbImaHWze0PEfvJHO7tCxKaP11GnUV9ZySuutMReLQNgTSYxqmfqa4wqXZERXIWtARpBtW/zBskLtKoGym+jg3N9tYEfzPEwmKJsU7TRGnDoyQzBTjGVEhoMGNuu1jMs0KFqRf1fEBimttPK8+IvlJL+eLcwRc9Rx8FRfMFrK6VN1NYIhszYY/WGZClvL41jaxPlfUNkuE92/mAAtmo7F1kpRnLHCCud4aOOCPwJIvaepUxCtuZCs3idQckFrWrCUUuOZCdyS9+gRywVNpLIWJFw5iUZhcUMqje951vJehzPjW0+4zEfZ+ObUp2g4T6HLJYZZAZy/AhZHcl+rdiw5Q0arE3SBZSXtSsGwtjc83nqBCQNqG828WKIJC2lahiUlaZ55ZDGsp5Fpv0hAXym0IqWyelN6dYIFlxOts5z46p1E8SWSC/5SYYzXhvh9wlWNO5lnax80xr/UOOtkK2UfJF9wUmtUL9DbmZFC05Cz3eivlvTYBpaWOs+66RLcEsGnaDtD63/1PJYirUkAnn/EqrPRUGgoPbiLV3rKlcVMMYax2YlBe8Tpw7Ve8S9eUiHsdcf1z3efZ7syPNqPZmOAqan9So567JUEj89BueTAcoTml33fje+ccRF/X6KmJrdAyBRC7uJh0V2eyC5h/DOb968veKaMhBFdj6/Pdp0pwYOxqotCDjp8M5JDVqY5c4aylsLrFLT0e5KBJW0tDYJy7iMiULHmIkpLlsmaxcSayY71FZpZHGU69hkoulP0S/CzPFbtpTVhUuIrFwz2yzYxdAbHlu4ZP7ZjTmTFFIZ7+htVxyVHRpoNHOjAp3BWQehbczsGfY90HAEmg2Sr0Bdny7RXG9OOuRGa+LonBBaEw26OMGyByb6IGj2MtkTlmKEQX1TPCr3i4+zZhJZDkqIBglvZHjAmi9RTmNBrI90sX2OFurhUqsgaSfFov5ZmrOKvx6AyyVfeXyDZCZEH48GS8942TyGfg0Eurt/GlWF/Z5MUd2F3tPRgAtgZPmGPFbKWCCY3E7E67bHyqj5RF6AoOsF4thT5FULxYDTWhWvxiRAes0/QJYm4cLXXEKBgNyznY+a/YUqYubZcHDYXS80XI9Yhs7WC6BjGJFiFGuerAepl1wiic7JHI+BMf1H8kh8wKInzPySdWnJ/OX5xkI9Tyza9ADVM4V0ITtoK7Sjxu1tLk+rTSARiXNV+pOFqllQD51w6sQRBn4LUN2FesXSBikI5yERZ13oxeihumqLvfT9jfS1U0Evu1p3FPfxldiTCpp4209pZCj8L9+IF0dkbE9V79B0l9Rog+RSNUjstfg+9LYYUu44a8rVSGNaeYXBlQDP7Dgv6qJmjXQJ4juwvHYuPX+urvF2untrm95nBiT5dLbuaGRMLZyGFDKzGy9lzzeQnmBHMl7bnueCsls9BsnIbhrHrtBgkRCNx9/CB+I20GPwU4lVcYBE6HqdkApZE+M7N+EOSCCYDbbNnK/V8R8RnDu7dT6ps+eE+ku3yDr9N04UDnKemaycd3zFMjCc6+bg4m142r2vlJTDkg2no6kKXU3OzvhpDhNjYTCM8LxKNden9jezS49AcPXTScoxOh4fJ2u4tyNadF97+c3Z+gOO6WXm7U7BXvdbjrxdR8l9eB1EvmUEobk0khczWk7yfxbyvTHCRJuECXjes8sMLtCPkQybpADEmHRUhEphdafvPkIkSs9pA8yhxUUOIw5EvTTvZ/f3BtWSPVolikd+P3pMu3lBjlobm+3/Le6PahO7jJ9lTg2YKN6mTtI/b3zA0YqU5RCFgskrNTd9vWApOhsW7v43nnQ3MQN2e2Tv2/coKt92E4QVUho6L70JRm0ovPLdjhbIsHBZmTNVFGxSOTkpb9BMpb+crBvqhuYZEsXrZLokBkQcduFLr7ulS0fLhzjfIEB/+wgoDh3d2P7thsk5FZ9W1yLFbWnB+fNuT9VbG84+1t2PO81pH6D7GzDeRMUeIzRcVEuYRTEufadRCG+jnsJubn3U9z3wb+2rScrJERhruUCOROfwNgudHE7JpjidsvLtcN+nc3bGTnZ2jy/Qf/vec7Hq7F0G9UMG8g2WpSwZZEQbjOzxnE5p7PiYBAI1DDsBtlGiRaaitnMkpiSUpdJ/q1bzMKu1S0Sjr8JaZZGL3E6egNmhcQMI1+p3ZOd3jzfADtfHolPiwPnyyjxLIsGGlOBot5afBpqRYmcBGVhT8+Jz1ss4DfTnI5djApMDYQ+NeY5b3O2RKMkWjh8c7fJjIR5kXo7IXmT7expAYQ90LIfexQA+BQr5gtgb6Xsvqri0yPNbqGSS+ATIIvWA4IoBrnv7lEg5og9BGM7tu811jBQJ78Advc3XPIJ9IRr7X07kz85Gnss5RYhHeGJBHAMVqCdR6SXtkQjfjUiLc/oXq5HhBizcYwmOfaapRbjdIQsKmKTtCP1PEGD1necT4z4tJc/NylxvtEAEyQYqVgMhXytfgYaMz9bNFwQczR2TFq6chahYmfIYgdWNJJdpZrtULHYSnzbR4SoNBK2TzzIomwkaLSsSXwbUYoxn6yLpQWqREm+wsV4zUqUFD4R56eHvR7YTxkPJHjLXL6bA7I7y+PCShErAmPz7VfVyCezcOu1gpQG9qiUs87kTLfw0AeUJ45ISp58g4QM9bd54DfV4Zq3N7FPWKeUtmz+vxMlv3celMQhty/sU+KyM5yzEvkGWcfM5ewHBPLpidEvkCX9oZWZ8EYBCWtm+ysVJWOKhY9+XSArDe4olhY9f5zKas/hB9RIGF3tfaZKnKZBZuwSU420PqKaRbXvc2Zl27YohBYDkf88OnEubH48dinPHSEQ++lsItG3R1uce2PqZT/7voE0vt92TrJ3mgmljJ3gJW5Hz+T04wZJx0T4L4TXDMiRR7zqp4ql2ROCZkA6c7A86OSq5+R1IEdOMU/V6M8zi1HDw6WagQNpf3ggTCROOfMWsPP5/PXC/qOp2A3SSvWy5/l97my9NvejOUq+Q6OC4GrtvCL2QqRIjJ3/Ps2SmbYV1ZnCz+KlsOmAzxtkrTQIzvTJx0WZZX+WCKWydm5eyA78gDkbHExYvVTenz6gZ05byJRSnmfOUGApTn8bd4ud98qWiGfvCZHQbt4mnArpEFzj7A9iMXB6W5VKZEu1RQ2dSid1hqu71Z0oKebZ2hz7sTmJ7MlHi8dm5D3qTM6oO5YgThOycIa3tIhHsp6Hpzweijog2bclfKBKGpbBaMLYslhQyITuH2Xgyg/ofMqh71a68oxg/jM2FchvbkOXUN2ptBpZ2VP1QlfkO2r4y44Ef/MQvuZF58f5HvFNqbSfI1KGODuhpJ1CLZElMSK5zl3Os7Acfbk0svCWOl8aAS2tRqmi+apTYqdovHhAWspRMi9tQ3b/h37TL5AGmy/KRZQJSyckmEOkEIndZBw6b+tZAGFujrEfAhZzdOryNdKcxKZ7Y6uadAY2NtTZ3kWx6vZ0D4uWC9+aH3hhfVvrKQLuMJ3ndsgpIHvatKN3kYGb0vtuFfAtK/nqzgj5q4FsydXDDSlOZoC3lt3YVFycCX7lNyOCt0GLPPor+bZF9p2EJXggm4XAbgyiUMDaWwhJ4e3mc5eJ6WdnYOaQy6GhgU7VKHxY38LMmPIb+yhHLJl9xOMdqO9byPeV5vR2vDPGIoJo3auuAh18Oe1ggALCnPZoxSnOmi+Qs63AGchGmGV75L/p0ezJTJ4XQJhJ+3lmBYSwZROA5dgUZIZf06OQUAL5tHi4BgSnYAHDfihW+VShX3h7na/i0w0GYtutewWwPwmo8b6bILPOGoZ1C+U+soAht4sjZKpC6HWKhz/x8uhOoAQSg7YW7a7FSzTOyKGHkyGLajcg7entfoOEjNtdcUUSD1TUBLMwvPcaya7l82rMnnuLVBLlInY+zrCb5yi1it6lGm9YHJDMNooKHGXu0dLGCW0X8felYDoWLc74+jd90OqY+xXOJLgvdV/bLrgpTtOfx7Rsu2K+bxAVgjTeRBaBpL2T36+LedqTX3/u3UYDkt3o+gXSGbYpe0XiNJ3RhnyFZAJV3ak534wdHLjYeE0JMeZTK/G+WSPOCEzOx1vpJ6iuZxbzb6SYZ4cciBDGAQnyrPWc0urO0ProV0g2rIn4qHgwEchOWXl+wc3ZRuh1jys+y+cZ6CO/QUIUtLpdMd+nictGZ8hFaIBP6bbdyVR9vaXJkFC6GDODI0cgUKWnAMlnTt7K8+/9xMVMvt8Rk2OW/P92SSEphyPdXJlSuBgpjzc5WyBpae9O0MqtxzedSgsOplzu7PBcow5NUjK7UnAGN8j6zPRi562xyfC5X7Y/zoMZiWvKfKbSUOMlxKLs5+Yj13jdpqggQmvUAyJcq5Gsj4ykKKX5sfo57T6Vii815ppHUlQR6X3OavIcb2lJFxwYbcrxPIhGMmtt32JlozY2+d1psspJ2wYfK+43yEdbiiJkpffyzRGLskYTqfZA8r3iZGdkh4Xj0S/GlLbWk/lO51UpmEDyyeKxuff3zj+K/Hhd2QoJGeevRBDzzFTm04XkYqeFUd7eLgrJd4svSkEYd8/T84WbtFdqlWMna4oxIbGh35z7UPO9r5zTW+AhkNDr2nbSih4fQP54VOV8i5+n2OPtpyKS8r2zSCyqZLMy4brXCRNldbiT88Tew5xJF8iWKLijkev31exPL9d8bLsKYC+QscceidC/UtvNxyW998eKOjviQOylXDTO5DPwXt9HusUcB11c200hznuwRep+ikh8erIz0vZniFVPAzfaHjsFxI2ItjfKYB+Jbu4I0QqiYFZAG/ux8+/tAWux3vLFiBl8MO8mqQrItrSR2rNX/ed/+e33v/7+62+///q3v/wfQMQN8oCSAAA=</Resource>
        </Resources>";

            // Marker data in the shape the multitest model takes as its XML argument: a
            // therapeuticTask element with a TimeStarted attribute and an m element per marker
            // with a t attribute.
            String normalData = @"<data>
                      <therapeuticTask TimeStarted=""636234436282158828"">
                        <markers xmlns="""">
                          <m t=""636234436287980000"" />
                          <m t=""636234436298370000"" />
                          <m t=""636234436309170000"" />
                          <m t=""636234436316650000"" />
                          <m t=""636234436326630000"" />
                          <m t=""636234436332450000"" />
                          <m t=""636234436354060000"" />
                          <m t= ""636234436359880000"" />
                        </markers>
                      </therapeuticTask>
                    </data>";

            // Collects the unzipped resources in document order; XElement.Parse throws if the XML
            // text is malformed.
            var resourceList = new List<XElement>();

            foreach (var resc in XElement.Parse(ziped_zeroCh).Elements("Resource"))
            {
                // CompressionUtility.Unzip gets the element's text content, not its attributes, so
                // the Id values are not carried into the list.
                resourceList.Add(CompressionUtility.Unzip(resc.Value));
            }

            var therapeuticTask = TherapeuticTaskResults.CreateFakeResultsMultitestTemp();

            // Assigning Model raises change notices for Model and IsMovieAvailable. The resource
            // list and the remaining arguments are passed to the model exactly as given.
            Model = new AnalyzeMultitestModel(new MultitestReportParts(resourceList,70), "1", 1, therapeuticTask, XElement.Parse(normalData), null);

            // Uses the same two localized label keys as the multitest branch of Initialize, so
            // both paths label the series the same way.
            presenter = new MultitestAnalyzePresenter(Model as AnalyzeMultitestModel, this, new string[] { dialogService.GetText("LeftLegLoad"), dialogService.GetText("RightLegLoad") });

            // Goes through the property setter, so messenger listeners for the ChartMousePosition
            // token also receive the start time.
            ChartMousePosition = Model.TherapeuticTask.TimeStarted;
            
        }

        /// <summary>
        /// Construction path for normal navigation. Model and presenter remain null until
        /// Initialize supplies a model.
        /// </summary>
        public AnalyzeTestsViewModel(INavigationService navigationService, 
            IDialogService dialogService, 
            ITherapistService therapistService) 
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            // Commands must exist before the view binds to them, so they are created here rather
            // than in Initialize.
            InitializeCommands();
            // Hands this instance to the base class registration.
            RegisterMe(this);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Hides the base Title with new, so _title is returned only when the object is read
        /// through this type; a reference of the base type reaches the base member instead.
        /// </summary>
        new public string Title
        {
            get { return _title; }
        }

        /// <summary>
        /// Also hides the base member; through this type it always returns an empty string.
        /// </summary>
        new public string SubTitle
        {
            get { return ""; }
        }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand ClearAllMarkersCommand { get; set; }

        public RelayCommand JumpToReportCommand { get; set; }

        public RelayCommand FinishCommand { get; set; }

        public RelayCommand FinishAndViewReportCommand { get; set; }

        public RelayCommand PerformAutoAnalyzeCommand { get; set; }

        public RelayCommand ResetPlotModelCommand { get; set; }

        public RelayCommand SelectVideoCommand { get; set; }

        /// <summary>
        /// Returns an empty string for a null or empty title; ToUpper applies current-culture
        /// casing rules. Initialize raises its change notice itself, because _title has no setter
        /// that would.
        /// </summary>
        public string TitleToUpper
        {
            get
            {
                if (String.IsNullOrEmpty(_title))
                    return "";

                return _title.ToUpper();
            }
        }

        /// <summary>
        /// Raises a change notice on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Also raises IsMovieAvailable, since that property is computed from Model.MoviePath and
        /// would otherwise go stale in the view.
        /// </summary>
        public BaseAnalyzeModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
                RaisePropertyChanged("IsMovieAvailable");
            }
        }

        /// <summary>
        /// Constant unit label shown next to load values.
        /// </summary>
        public string Unit
        {
            get { return "kg"; }
        }

        /// <summary>
        /// Getter returns null when there is no presenter or the presenter has no plots. The setter
        /// replaces element 0 of the presenter's list, and silently does nothing without a
        /// presenter.
        /// </summary>
        public PlotModel FirstPlotModel
        {
            get
            {
                if (presenter != null)
                    return presenter.PlotModels.FirstOrDefault();
                return null;
            }
            set
            {
                if (presenter == null)
                    return;
                presenter.PlotModels[0] = value;
                RaisePropertyChanged("FirstPlotModel");
            }
        }

        /// <summary>
        /// Getter returns a new empty PlotModel whenever there is no second plot, so a binding
        /// never receives null. That object is new on each read and not kept anywhere, so changes
        /// made to it are lost.
        /// </summary>
        public PlotModel SecondPlotModel
        {
            get
            {
                if (presenter != null && presenter.PlotModels.Count > 1)
                    return (presenter.PlotModels[1]);
                return new PlotModel();
            }
            set
            {
                if (presenter == null)
                    return;
                // Replaces the second plot only if that slot already holds a model; the change
                // notice is raised in either case.
                if (presenter.PlotModels[1] != null)
                    presenter.PlotModels[1] = value;
                RaisePropertyChanged("SecondPlotModel");
            }
        }

        /// <summary>
        /// While the field is null, each read returns a new empty list. Clearing or filling that
        /// list changes nothing stored here.
        /// </summary>
        public List<StatisticTypeValue> CurrentStatisticTypesValues
        {
            get { return _currentStatisticTypesValues ?? new List<StatisticTypeValue>(); }
            set
            {
                _currentStatisticTypesValues = value;
                RaisePropertyChanged("CurrentStatisticTypesValues");
            }
        }

        /// <summary>
        /// Splits a total of 250 units across the plots with integer division: one plot gives 250,
        /// two give 125 each and three give 83. It returns the full 250 when there is no presenter
        /// or plot list.
        /// </summary>
        public int MinChartHeight
        {
            get
            {
                if (presenter == null || presenter.PlotModels == null)
                    return 250;
                return 250 / presenter.PlotModels.Count;
            }
        }

        /// <summary>
        /// Sends each value through Messenger.Default with the token "ChartMousePosition", so only
        /// recipients registered with that token get it. The send also happens when the value is
        /// unchanged.
        /// </summary>
        public DateTime ChartMousePosition
        {
            get { return _chartMousePosition; }
            set
            {
                _chartMousePosition = value;
                RaisePropertyChanged("ChartMousePosition");
                Messenger.Default.Send(value, "ChartMousePosition");
            }
        }

        /// <summary>
        /// False when Model is null or has no MoviePath; it turns true once ReloadVideo assigns a
        /// path.
        /// </summary>
        public bool IsMovieAvailable
        {
            get { return Model?.MoviePath != null; }
        }

        public TherapeuticTaskFactory ConfigParametersPresenter
        {
            get { return _configParametersPresenter; }
            set
            {
                _configParametersPresenter = value;
                RaisePropertyChanged("ConfigParametersPresenter");
            }
        }

        /// <summary>
        /// Initialize and ClearAllMarkersCommand reset this to false.
        /// </summary>
        public bool AreThereAnyAnnotations
        {
            get { return _areThereAnyAnnotations; }
            set
            {
                _areThereAnyAnnotations = value;
                RaisePropertyChanged("AreThereAnyAnnotations");
            }
        }

        /// <summary>
        /// True only for exactly two plot models. For example, a multitest presenter with two plots
        /// shows the second chart, while one or three plots hide it.
        /// </summary>
        public bool IsSecondPlotVisible
        {
            get { return presenter != null && presenter.PlotModels.Count == 2; }
        }

        /// <summary>
        /// Matches the guard in PerformAutoAnalyzeCommand, so the button is offered only when the
        /// command would act.
        /// </summary>
        public bool IsAutoAnalyzeAvaiable
        {
            get { return presenter is SteptestAnalyzePresenter; }
        }

        /// <summary>
        /// A null therapistService counts as offline through the ?? true fallback, so the button
        /// stays hidden. Example: online, the task has a movie statistic and MoviePath is null,
        /// giving true; after ReloadVideo sets a path it turns false.
        /// </summary>
        public bool IsLoadVideoButtonVisible
        {
            get { return !(therapistService?.IsServerOffline ?? true) && MovieStatistic != null && !IsMovieAvailable; }
        }

        public bool IsSelectVideoButtonVisible
        {
            get { return _isSelectVideoButtonVisible; }
            set
            {
                _isSelectVideoButtonVisible = value;
                RaisePropertyChanged("IsSelectVideoButtonVisible");
            }
        }

        /// <summary>
        /// Creates a new Device from the task's hardware type on every read and returns its name.
        /// It returns an empty string when the factory or its task is missing.
        /// </summary>
        public string DeviceName
        {
            get
            {
                if (ConfigParametersPresenter == null || ConfigParametersPresenter.TherapeuticTask == null)
                    return "";
                Device device = new Device(ConfigParametersPresenter.TherapeuticTask.HardwareType);
                return device.Name;
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// SingleOrDefault returns null when no statistic has IsMovie or any link in the chain is
        /// null. It throws InvalidOperationException if more than one statistic is flagged as a
        /// movie.
        /// </summary>
        private Statistic MovieStatistic
        {
            get { return Model?.TherapeuticTask?.Statistics?.SingleOrDefault(s => s.IsMovie); }
        }

        /// <summary>
        /// The expected video file name is "r_" followed by the movie statistic's ResourceId, so an
        /// id of abc gives r_abc. It is null when there is no movie statistic.
        /// </summary>
        private string MovieFileName
        {
            get { return MovieStatistic != null ? "r_" + MovieStatistic?.ResourceId : null; }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Call this after construction and before using the commands, since it sets Model and
        /// presenter. A param that is not a BaseAnalyzeModel leaves Model null.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            Model =  param as BaseAnalyzeModel;
            // A visual state of "VideoReport" selects the video report title; any other value,
            // including null, selects the data analysis title.
            _title = visualStateName == "VideoReport" ? dialogService.GetText("videoReport") : dialogService.GetText("dataAnalizeTask");
            AreThereAnyAnnotations = false;

            // Each branch sets both the task factory and a matching presenter. If no branch
            // matches, both keep the values they already held.
            if (Model is AnalyzeMultitestModel)
            {
                ConfigParametersPresenter =
                new TherapeuticTaskFactory(Model.TherapeuticTask.TherapeuticTask, Key);
                presenter = new MultitestAnalyzePresenter(Model as AnalyzeMultitestModel,
                    this, new[] { dialogService.GetText("LeftLegLoad"),
                      dialogService.GetText("RightLegLoad") });
            }
            else if (Model is AnalyzeSteptestModel)
            {
                ConfigParametersPresenter = 
                new TherapeuticTaskFactory(Model.TherapeuticTask.TherapeuticTask, Key);
                presenter = new SteptestAnalyzePresenter(Model as AnalyzeSteptestModel, this);
            }
            else if (Model is VideoReportModel)
            {
                ConfigParametersPresenter =
                new TherapeuticTaskFactory(Model.TherapeuticTask.TherapeuticTask, Key);
                presenter = new VideoReportPresenter(Model as VideoReportModel, this);
            }

            // Moves the chart cursor to the start of the task and broadcasts it, so linked views
            // begin at the same point.
            if (Model != null && Model.TherapeuticTask != null)
                ChartMousePosition = Model.TherapeuticTask.TimeStarted;

            // Works on whatever CurrentStatisticTypesValues returns, so it has no lasting effect
            // while the backing field is null.
            CurrentStatisticTypesValues.Clear();

            // Reads therapistService without a null check, unlike IsLoadVideoButtonVisible. When
            // online and the task has a movie statistic, it expects the video under the program
            // data folder's "VAST.Rehab Videos" subfolder.
            if (!therapistService.IsServerOffline && MovieStatistic != null)
            {
                String path = Path.Combine(SoftwareLine.ProgramDataFolder, "VAST.Rehab Videos",
                    MovieFileName);
                // ReloadVideo sets the path whether or not a file exists there, so
                // IsMovieAvailable reports a configured path, not a confirmed file.
                ReloadVideo(path);
            }

            // These properties all derive from presenter, Model or _title, which were replaced
            // above without their own notices, so the view is told to re-read each of them.
            RaisePropertyChanged("TitleToUpper");
            RaisePropertyChanged("FirstPlotModel");
            RaisePropertyChanged("SecondPlotModel");
            RaisePropertyChanged("IsSecondPlotVisible");
            RaisePropertyChanged("IsAutoAnalyzeAvaiable");
            RaisePropertyChanged("DeviceName");
            RaisePropertyChanged("CurrentStatisticTypesValues");
            RaisePropertyChanged("IsLoadVideoButtonVisible");
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Each command is a RelayCommand wrapping a lambda. The async lambdas run as async void,
        /// so an exception they let escape is raised on the synchronization context rather than
        /// returned to whoever ran the command.
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Sets CanceledEdit on the model before navigating back.
                Model.CanceledEdit = true;
                await navigationService.GoBack(Key);
            });

            ClearAllMarkersCommand = new RelayCommand(() =>
            {
                FirstPlotModel.Annotations.Clear();
                FirstPlotModel.InvalidatePlot(false);

                SecondPlotModel.Annotations.Clear();
                SecondPlotModel.InvalidatePlot(false);

                AreThereAnyAnnotations = false;
            });

            // Loads the workout and the patient, wraps the workout in a WorkoutReport and opens
            // the report view in the ReportNoAnalysis state. The task start time is passed as
            // ticks to the report model.
            JumpToReportCommand = new RelayCommand(async () =>
            {
                Workout workout = await therapistService.GetPatientWorkout(Model.PatientId, Model.WorkoutId);

                WorkoutReport report = new WorkoutReport(workout);

                WorkoutReportModel viewModel = 
                    new WorkoutReportModel(await therapistService.GetPatient(Model.PatientId), 
                    report, Model.TherapeuticTask.TimeStarted.Ticks);

                await navigationService.AwaitableNavigate("Views/WorkoutReportView.xaml", viewModel,
                    WorkoutReportVisualStates.ReportNoAnalysis.ToString(), Key);
            });

            // Marks the view busy while FinishAnalysis commits, and navigates back only when it
            // returns true; on false the user stays on the screen after the message shown inside
            // FinishAnalysis.
            FinishCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;
                    bool collecting_complete = await FinishAnalysis();
                    IsBusy = false;
                    if (collecting_complete)
                    {
                        await this.navigationService.GoBack(Key);
                    }
                }
                catch (Exception)
                {
                    // For a sandbox therapist the failure is turned into an informational dialog
                    // and swallowed. Otherwise the generic failure message is shown and the
                    // exception is rethrown.
                    if (therapistService.LoggedInTherapist.IsSandbox)
                    {
                        await SandboxTherapistService.NotAvailableInSandboxModeInfo(dialogService);
                        IsBusy = false;
                    }
                    else
                    {
                        await dialogService.ShowMessage("operationFailed", "");
                        IsBusy = false;
                        throw;
                    }
                }
            });

            // Same commit flow as FinishCommand, but on success it prints the report before
            // navigating back. IsBusy ends false on every path, including the rethrow.
            FinishAndViewReportCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;
                    bool collecting_complete = await FinishAnalysis();
                    
                    if (collecting_complete)
                    {
                        await printReport();
                        IsBusy = false;
                        await navigationService.GoBack(Key);
                    }
                    else
                    {
                        IsBusy = false;
                    }
                    IsBusy = false;
                }
                catch (Exception)
                {
                    // Unlike FinishCommand, the non-sandbox branch rethrows without first showing
                    // the operationFailed message.
                    if (therapistService.LoggedInTherapist.IsSandbox)
                    {
                        await SandboxTherapistService.NotAvailableInSandboxModeInfo(dialogService);
                        IsBusy = false;
                    }
                    else
                    {
                        IsBusy = false;
                        throw;
                    }
                }
            });

            PerformAutoAnalyzeCommand = new RelayCommand(() =>
            {
                // Only the steptest presenter gets the request; for other presenters the command
                // does nothing.
                if (presenter is SteptestAnalyzePresenter)
                {
                    presenter.PerformAutoAnalyze();
                }
            });

            ResetPlotModelCommand = new RelayCommand(() =>
            {
                // Delegates to the current presenter to rebuild its plot state.
                presenter.ResetPlotModel();
            });

            SelectVideoCommand = new RelayCommand(() =>
             {
                 // Cancelling the folder dialog yields null, and ReloadVideo then returns without
                 // changing anything.
                 string path = GetMoviePathFromDialog();
                 ReloadVideo(path);
             });
        }

        /// <summary>
        /// Clearing the path makes IsMovieAvailable false and can bring the load-video button back,
        /// so both notices are raised.
        /// </summary>
        public void ResetMoviePath()
        {
            Model.MoviePath = null;
            RaisePropertyChanged("IsMovieAvailable");
            RaisePropertyChanged("IsLoadVideoButtonVisible");
        }

        /// <summary>
        /// The user picks only a folder; the file name is always MovieFileName. The dialog opens
        /// rooted at the desktop, and null is returned for any result other than OK.
        /// </summary>
        private string GetMoviePathFromDialog()
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog()
            {
                RootFolder = Environment.SpecialFolder.Desktop
            };

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                // Path.Combine throws ArgumentNullException if MovieFileName is null, which
                // happens when the task has no movie statistic.
                return Path.Combine(folderBrowserDialog.SelectedPath, MovieFileName);
            }

            return null;
        }

        /// <summary>
        /// Ignores null or empty paths. new Uri expects an absolute path and throws
        /// UriFormatException otherwise.
        /// </summary>
        private void ReloadVideo(string path)
        {
            if (String.IsNullOrEmpty(path))
                return;

            // The path is set and the notices raised before the message is sent, so a listener
            // handling "ReloadVideo" already sees the new MoviePath.
            Model.MoviePath = new Uri(path);
            RaisePropertyChanged("Model");
            RaisePropertyChanged("IsMovieAvailable");
            RaisePropertyChanged("IsLoadVideoButtonVisible");
            // Sends the bare string "ReloadVideo" without a token, so recipients registered for
            // string messages without a token receive it.
            Messenger.Default.Send("ReloadVideo");
        }

        /// <summary>
        /// Runs in two phases. If generating results throws an EvvanorException, its message is
        /// shown and false is returned; other exceptions from that call reach the calling command.
        /// Any failure while committing shows "updatingReportFailed" and returns false. True means
        /// the results were committed and the metadata was stored.
        /// </summary>
        private async Task<bool> FinishAnalysis()
        {
            ObservableCollection<ObservableCollection<string>> results;

            try
            {
                results = presenter.GenerateResults();
            }
            catch (EvvanorException e)
            {
                await dialogService.ShowMessage(e.Message, "", true);
                return false;
            }

            try
            {
                BaseAnalyzeModel model = Model;
                // Sends the result table, the presenter's X markers, the patient id and the task,
                // plus a numeric argument chosen by presenter type: 140 for multitest and 10007
                // otherwise.
                XElement metaData = await therapistService.CommitAnalysisResults(results,
                    presenter.GenerateXMarkers(), Model.PatientId, Model.TherapeuticTask,
                    presenter is MultitestAnalyzePresenter ? 140 : 10007);
                // The Model reference was taken before the await, so the metadata goes to the
                // model that was committed. The next line reads the property again.
                model.XMetaData = metaData;
                // Mirrors the returned metadata as a string onto the workout's xMetadata, so the
                // workout and the analysis model hold the same values.
                Model.TherapeuticTask.WorkoutReport.Workout.xMetadata = Model.XMetaData.ToString();
                return true;
            }
            catch
            {
                await dialogService.ShowMessage("updatingReportFailed", "");
                return false;
            }
        }

        /// <summary>
        /// Opens the print view only when at least one page was produced; otherwise it shows the
        /// "nothingToPrint" message and returns without navigating.
        /// </summary>
        private async Task printReport()
        {
            ViewModels.PrintOutModel printOutModel = await prepareModelForPrint();
            if (printOutModel.Pages.Any())
                await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", printOutModel, this.Key);
            else
            {
                await dialogService.ShowMessage("nothingToPrint", "");
            }
        }

        /// <summary>
        /// Fetches the patient and fills in missing resources on the task before building the
        /// print-out, because the print-out is built from that same task object.
        /// </summary>
        private async Task<ViewModels.PrintOutModel> prepareModelForPrint()
        {
            var selectedTherapeuticTask = Model.TherapeuticTask;
            var selectedPatient = await therapistService.GetPatient(Model.PatientId);
            var therapist = therapistService.LoggedInTherapist;

            await therapistService.UpdateMissingResourcesInTherapeuticTaskResults(selectedTherapeuticTask, selectedPatient.ID);
            // A task Id of 128 selects the Multitest report; any other Id, such as one from a
            // video report, falls through to Steptest.
            var reportType = selectedTherapeuticTask.TherapeuticTask.Id == 128
                    ? ReportType.Multitest
                    : ReportType.Steptest;

            // Passes null as the final argument to CreateTherapeuticTaskResultsPrintOut.
            return new ViewModels.PrintOutModel(
                BasePrintOutModel.CreateTherapeuticTaskResultsPrintOut(selectedTherapeuticTask, selectedPatient,
                    therapist, null), reportType);
        }

        /// <summary>
        /// Explicit implementations keep these hooks off the public surface while still letting
        /// IViewModel callers reach the base behaviour.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }


        /// <summary>
        /// Returns the base class's navigation key; this same Key value is passed with every
        /// navigation call in this class.
        /// </summary>
        NavigationKeys IViewModel.Key
        {
            get { return base.Key; }
        }

        #endregion
    }
}
